// Stands in for the absent engine: scalar helpers over Q32.32 reals.
namespace Carbon.Core.Numerics.Q64
{
    public static class Q64Math
    {
        public static readonly Real Zero = Real.Zero;
        public static readonly Real One = Real.One;
        // The smallest step the steering code tells apart from zero: one thousandth.
        public static readonly Real Epsilon1 = Real.Epsilon1;
        // Larger than any distance on a map.
        public static readonly Real Infinity = Real.Infinity;

        public static Real Max(Real a, Real b) => Real.Max(a, b);
        public static Real Min(Real a, Real b) => Real.Min(a, b);
        public static Real Clamp(Real value, Real min, Real max) => Real.Clamp(value, min, max);
        public static Real Sqrt(Real value) => Real.Sqrt(value);
        public static Real Sign(Real value) => value < Real.Zero ? -Real.One : (value > Real.Zero ? Real.One : Real.Zero);

        // A whole or a half power; other exponents have no fixed-point form here.
        public static Real Pow(Real value, Real exponent)
        {
            if (exponent == Real.Half)
            {
                return Real.Sqrt(value);
            }
            if (Real.Truncate(exponent) != exponent)
            {
                throw new System.NotSupportedException($"Pow takes whole or half exponents, not {exponent}.");
            }
            long power = exponent.IntegerValue;
            Real result = Real.One;
            Real factor = power < 0 ? Real.One / value : value;
            for (long i = 0; i < System.Math.Abs(power); ++i)
            {
                result *= factor;
            }
            return result;
        }

        // Equal within Epsilon1.
        public static bool AlmostEqual(Real a, Real b) => Real.Abs(a - b) < Epsilon1;
    }
}
