// Stands in for the absent engine: conversions of Real to host number types.
namespace Carbon.Core.Numerics.Q64
{
    public static class Convert
    {
        public static float ToSingle(Real value) => (float)value;

        // For constants written as doubles; the rounding is the same on every machine.
        public static Real ToSimQ64(this double value) => (Real)value;

        public static Real ToQ64(this int value) => new Real(value);
    }
}
