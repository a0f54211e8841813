/*
 * Counts and detects repeated tags in a tag reference array by a direct pairwise scan.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Simulation.Data;

	public static class TagValidatorHelper
	{
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static int CountOccurrences( Reference<Tag>[] collection , Tag tag )
		{
			int c = 0;

			foreach ( var reference in collection )
			{
				if ( reference == tag )
				{
					++c;
				}
			}

			return c;
		}

		/// <summary>
		/// True when some tag occurs more than once; an absent collection has no duplicates.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool HasDuplicateTags( this Reference<Tag>[] collection )
		{
			if ( collection == null )
			{
				return false;
			}

			foreach ( var reference in collection )
			{
				// Each entry is counted against the full array, so the work grows with the square
				// of the length. For A, B, A, the first entry counts 2 and the method returns
				// true.
				if ( CountOccurrences( collection , reference ) > 1 )
				{
					return true;
				}
			}

			return false;
		}
	}
}
