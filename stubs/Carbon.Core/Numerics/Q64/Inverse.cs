// Stands in for the absent engine: exact reciprocals kept as Q32.32 constants.
namespace Carbon.Core.Numerics.Q64
{
    public static class Inverse
    {
        public static readonly Real Sixteen = Real.One / (Real)16;
    }
}
