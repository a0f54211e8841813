/*
 * Checks the weapon blueprint a fire-weapon action refers to, running three checks in order and
 * stopping at the first that fails.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	/// <summary>
	/// A fired weapon blueprint needs a WeaponElement and must not have a TargetingElement.
	/// Its WeaponElement must have IgnoreRange set.
	/// </summary>
	public class FireWeaponActionProviderValidator : AttributeValidatorBase<FireWeaponActionProvider>
	{
		private const string kMissingWeaponAttributes = "You cannot have a weapon EntityBlueprint with no WeaponAttributes in FireWeaponAction.";
		private const string kWeaponIgnoreRangeIsFalse = "IgnoreRange should be set in the WeaponAttributes of the weapon EntityBlueprint in FireWeaponAction.";
		private const string kHasTargetingAttributes = "You cannot have a weapon EntityBlueprint with TargetingAttributes in FireWeaponAction.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , FireWeaponActionProvider obj )
		{
			// A blueprint with no WeaponElement fails here, before its IgnoreRange could be read.
			if ( !obj.Weapon.Reference.HasElement<WeaponElement>() )
			{
				return ValidationResult.Fail( kMissingWeaponAttributes );
			}

			// GetElement is reached only after HasElement has confirmed that the WeaponElement is
			// present.
			if ( !obj.Weapon.Reference.GetElement<WeaponElement>().IgnoreRange )
			{
				return ValidationResult.Fail( kWeaponIgnoreRangeIsFalse );
			}

			// The TargetingElement test runs last, so a blueprint failing an earlier check never
			// reports this one.
			if ( obj.Weapon.Reference.HasElement<TargetingElement>() )
			{
				return ValidationResult.Fail( kHasTargetingAttributes );
			}

			return ValidationResult.Pass;
		}
	}
}
