/*
 * Checks the army specification validator on tiers built from population bases: a non-decreasing
 * list passes and a list that drops fails.
 */
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class ArmySpecificationValidatorTests
    {
        // Army specification tiers must not go down in population base; equal neighbours pass.
        [Fact]
        public void ArmySpecificationValidatorRejectsTiersOutOfOrder()
        {
            var validator = new AIArmySpecificationAttributesValidator();

            Assert.True(validator.Validate(null, Specification(10, 10, 20)).IsPassed);
            // 20 followed by 15 is a drop, so this list fails.
            Assert.False(validator.Validate(null, Specification(10, 20, 15)).IsPassed);
        }

        private static AIArmySpecificationAttributes Specification(params int[] populationBases)
        {
            // One tier per argument, in the same order, with only PopulationBase set.
            var tiers = new AIArmySpecificationTier[populationBases.Length];
            for (int i = 0; i < tiers.Length; ++i)
            {
                tiers[i] = new AIArmySpecificationTier { PopulationBase = populationBases[i] };
            }
            return new AIArmySpecificationAttributes { ArmySpecificationTiers = tiers };
        }
    }
}
