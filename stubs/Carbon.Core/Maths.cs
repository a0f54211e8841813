// Stands in for the absent engine: minimum and maximum of fixed-point values and vectors (component
// by component), and a count as a fixed-point value.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Maths
{
    public static class Maths
    {
        public static Real Max(in Real a, in Real b) => a >= b ? a : b;

        public static Real Min(in Real a, in Real b) => a <= b ? a : b;

        public static Vector2 Max(in Vector2 a, in Vector2 b) => new Vector2(Max(a.X, b.X), Max(a.Y, b.Y));

        public static Vector2 Min(in Vector2 a, in Vector2 b) => new Vector2(Min(a.X, b.X), Min(a.Y, b.Y));
    }

    public static class Countf
    {
        public static Real Convert(int count) => count;
    }
}
