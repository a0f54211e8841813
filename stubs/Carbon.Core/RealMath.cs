// Stands in for the absent engine: fixed-point constants outside the Real type.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public static class RealMath
    {
        public static readonly Real IntMax = int.MaxValue;
    }
}
