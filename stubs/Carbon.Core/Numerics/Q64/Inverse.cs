// Stands in for the absent engine: reciprocals and products with a reciprocal, in fixed point.
namespace Carbon.Core.Numerics.Q64
{
    public static class Inverse
    {
        public static readonly Real Sixteen = Real.One / 16;

        // value * (1 / divisor).
        public static Real MulWith(Real value, Real divisor) => value / divisor;
    }
}
