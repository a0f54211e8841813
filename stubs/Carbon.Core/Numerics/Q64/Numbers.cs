// Stands in for the absent engine: clamps for whole numbers and reals.
namespace Carbon.Core.Numerics.Q64
{
    public static class Numbers
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);

        public static Real Clamp(Real value, Real min, Real max) => Real.Clamp(value, min, max);
    }
}
