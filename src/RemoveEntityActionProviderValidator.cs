/*
 * Rejects a remove-entity action whose RemoveMethod is DespawnMethod.None.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public class RemoveEntityActionProviderValidator : AttributeValidatorBase<RemoveEntityActionProvider>
	{
		private const string kNoneDespawnMethod = "RemoveMethod must not be DespawnMethod.None.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , RemoveEntityActionProvider obj )
		{
			// Every other DespawnMethod value passes, and no other property is checked.
			if ( obj.RemoveMethod == DespawnMethod.None )
			{
				return ValidationResult.Fail( kNoneDespawnMethod );
			}

			return ValidationResult.Pass;
		}
	}
}
