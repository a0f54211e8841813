// Stands in for the absent engine: shared math tolerances.
using Carbon.Core.Numerics.Q64;

namespace Symphony3D
{
    public static class Static
    {
        // Smallest delta still told apart from zero: about 1/10,000 in Q32.32.
        public static readonly Real EpsilonDelta = Real.FromRawValue(429497);
    }
}
