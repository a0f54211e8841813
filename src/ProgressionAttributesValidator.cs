/*
 * Rejects a progression whose nested lists lead back to the root list, using a breadth-first walk
 * over list items.
 */
namespace Carbon.Simulation
{
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class ProgressionAttributesValidator : AttributeValidatorBase<ProgressionAttributes>
	{
		private const string kLooped = "Progression for attributes {0} has a loop. Make sure lists aren't linked back by their items";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , ProgressionAttributes obj )
		{
			if ( HasLoop( obj.Progression ) )
			{
				return ValidationResult.Fail(
					string.Format( kLooped , obj )
				);
			}

			return ValidationResult.Pass;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		private static bool HasLoop( ProgressionList list )
		{
			Queue<ProgressionBase> queue = new Queue<ProgressionBase>();
			HashSet<ProgressionList> visited = new HashSet<ProgressionList>();
			queue.Enqueue( list );

			while ( queue.Count > 0 )
			{
				ProgressionBase p = queue.Dequeue();
				// Non-list progressions and empty lists have nothing to walk, so they are skipped.
				if ( !( p is ProgressionList currentList ) || currentList.Internal.Items.Count == 0 )
				{
					continue;
				}

				// Any item that points back to the root counts as a loop.
				foreach ( var itemRef in currentList.Internal.Items )
				{
					// Only a reference to the root counts. For a root R holding A, where A holds
					// R, the root's own items pass this check, then A finds R and a loop is
					// reported.
					if ( itemRef.Reference == list )
					{
						return true;
					}
				}

				// The visited set keeps a list from being expanded twice, so a cycle that never
				// returns to the root still lets the walk end.
				if ( !visited.Add( currentList ) )
				{
					continue;
				}

				EnqueueListItems( queue , currentList );
			}

			return false;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		private static void EnqueueListItems( Queue<ProgressionBase> queue , ProgressionList list )
		{
			foreach ( var listProgressionRef in list.Internal.Items )
			{
				queue.Enqueue( listProgressionRef.Reference );
			}
		}
	}
}
