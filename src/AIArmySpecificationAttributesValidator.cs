/*
 * Rejects army specification tiers whose PopulationBase values go down anywhere along the array,
 * while equal neighbouring values are allowed.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Simulation.Data;

	public sealed class AIArmySpecificationAttributesValidator : AttributeValidatorBase<AIArmySpecificationAttributes>
	{
		private const string kOrder = "AI Army Specification are not sorted by ascending order of the Population Base";

		[MethodImpl( MethodImplOptions.NoInlining )]
		public override ValidationResult Validate( IAttributeDatabase attributeDb , AIArmySpecificationAttributes obj )
		{
			// Each tier is compared only with the one before it, so arrays of zero or one tier
			// pass. For bases 10, 20, 15 the check at index 2 fails.
			for ( int index = 1 ; index < obj.ArmySpecificationTiers.Length ; ++index )
			{
				if ( obj.ArmySpecificationTiers[ index ].PopulationBase < obj.ArmySpecificationTiers[ index - 1 ].PopulationBase )
				{
					return ValidationResult.Fail( kOrder );
				}
			}

			return ValidationResult.Pass;
		}
	}
}
