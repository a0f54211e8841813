/*
 * Requires the blueprint that a weapon swap enables to contain WeaponAttributes.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public class WeaponSwapActionProviderValidator : AttributeValidatorBase<WeaponSwapActionProvider>
	{
		private const string kMissingWeaponAttributes = "You cannot have a weapon EntityBlueprint with no WeaponAttributes in WeaponSwapActionProvider.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , WeaponSwapActionProvider obj )
		{
			// A null result from FindElement is the only case rejected; no other property is
			// checked.
			if ( obj.WeaponToEnable.Value.FindElement<WeaponAttributes>() == null )
			{
				return ValidationResult.Fail( kMissingWeaponAttributes );
			}

			return ValidationResult.Pass;
		}
	}
}
