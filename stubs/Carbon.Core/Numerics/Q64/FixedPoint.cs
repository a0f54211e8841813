// Stands in for the absent engine: conversions to the fixed-point type.
namespace Carbon.Core.Numerics.Q64
{
    public static class FixedPoint
    {
        public static readonly Real Zero = Real.Zero;

        public static Real Convert(int value) => value;
    }
}
