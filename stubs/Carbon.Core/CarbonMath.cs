// Stands in for the absent engine: fixed-step counting for time accumulators.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public static class CarbonMath
    {
        // Whole steps held in the accumulated time; the time keeps only the remainder.
        public static int GetGuidedIterationsCount(ref Real accumulatedTime, Real step)
        {
            int iterations = (accumulatedTime / step).IntegerValue;
            accumulatedTime -= step * iterations;
            return iterations;
        }
    }
}
