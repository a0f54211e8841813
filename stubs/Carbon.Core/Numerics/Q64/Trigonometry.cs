// Stands in for the absent engine: sine and cosine of an orientation, in fixed point.
namespace Carbon.Core.Numerics.Q64
{
    public static class Trigonometry
    {
        public static Real Sin(Orientation2 orientation) => Real.Sin(orientation.Angle);

        public static Real Cos(Orientation2 orientation) => Real.Cos(orientation.Angle);
    }
}
