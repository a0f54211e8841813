using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class AiGoalsTests
    {
        // A heat value stepping over thresholds, up or down, reports the first listed threshold it
        // crossed; a step between two thresholds reports none.
        [Fact]
        public void HeatMapStepReportsFirstListedCrossedThreshold()
        {
            var thresholds = Thresholds(10, 20, 30);

            Assert.True(HeatMapThresholdHelper.TryFindCrossedThreshold(thresholds, (Real)25, (Real)5, out var down));
            Assert.Equal(10, down.Value);
            Assert.True(HeatMapThresholdHelper.TryFindCrossedThreshold(thresholds, (Real)19, (Real)31, out var up));
            Assert.Equal(20, up.Value);
            Assert.False(HeatMapThresholdHelper.TryFindCrossedThreshold(thresholds, (Real)11, (Real)19, out var none));
            Assert.Null(none);
        }

        // Thresholds must rise strictly; a repeated value makes the list unsorted.
        [Fact]
        public void HeatMapThresholdsMustRiseStrictly()
        {
            Assert.True(HeatMapThresholdHelper.ThresholdsAreSorted(Thresholds(10, 20, 30)));
            Assert.False(HeatMapThresholdHelper.ThresholdsAreSorted(Thresholds(10, 20, 20)));
            Assert.False(HeatMapThresholdHelper.ThresholdsAreSorted(Thresholds(20, 10)));
        }

        private static Collection<HeatMapThreshold> Thresholds(params int[] values)
        {
            var thresholds = new Collection<HeatMapThreshold>();
            foreach (var value in values)
            {
                thresholds.Add(new HeatMapThreshold { Value = value });
            }

            return thresholds;
        }
    }
}
