using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class O1Tests
    {
        // Army specification tiers must not go down in population base; equal neighbours pass.
        [Fact]
        public void ArmySpecificationValidatorRejectsTiersOutOfOrder()
        {
            var validator = new AIArmySpecificationAttributesValidator();

            Assert.True(validator.Validate(null, Specification(10, 10, 20)).IsPassed);
            Assert.False(validator.Validate(null, Specification(10, 20, 15)).IsPassed);
        }

        // A formation layer with no exclusion matches any layer holding its include bits, and one
        // with an exclusion turns down a layer that has the excluded bit.
        [Fact]
        public void FormationLayerMatchesIncludeBitsAndTurnsDownExcludedOnes()
        {
            var ground = new FormationLayer(RTSCollisionLayer.Ground);
            var groundNotAir = new FormationLayer(RTSCollisionLayer.Ground, RTSCollisionLayer.Air);

            Assert.True(ground.Matches(RTSCollisionLayer.Ground | RTSCollisionLayer.Air));
            Assert.False(ground.Matches(RTSCollisionLayer.Air));
            Assert.True(groundNotAir.Matches(RTSCollisionLayer.Ground));
            Assert.False(groundNotAir.Matches(RTSCollisionLayer.Ground | RTSCollisionLayer.Air));
        }

        private static AIArmySpecificationAttributes Specification(params int[] populationBases)
        {
            var tiers = new AIArmySpecificationTier[populationBases.Length];
            for (int i = 0; i < tiers.Length; ++i)
            {
                tiers[i] = new AIArmySpecificationTier { PopulationBase = populationBases[i] };
            }
            return new AIArmySpecificationAttributes { ArmySpecificationTiers = tiers };
        }
    }
}
