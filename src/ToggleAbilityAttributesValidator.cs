/*
 * Requires every ability in a toggle ability to share the first ability's CastLifetime.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class ToggleAbilityAttributesValidator : AttributeValidatorBase<ToggleAbilityAttributes>
	{
		private const string kToggleAbilitiesDifferentCastLifetime = "Abilities for toggle ability must have the same Cast Lifetime setting.";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , ToggleAbilityAttributes obj )
		{
			foreach ( Reference<AbilityObjectBase> abilityObject in obj.Abilities )
			{
				// The first entry is compared with itself and passes. An empty array never reaches
				// this index and passes.
				if ( abilityObject.Reference.CastLifetime != obj.Abilities[ 0 ].Reference.CastLifetime )
				{
					return ValidationResult.Fail( kToggleAbilitiesDifferentCastLifetime );
				}
			}

			return ValidationResult.Pass;
		}
	}
}
