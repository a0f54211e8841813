using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class FormationLayersTests
    {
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
    }
}
