// Stands in for the absent engine: a real number of the wider kind, kept as a fixed-point value here.
namespace Carbon.Core.Numerics.Q64
{
    public readonly struct Real64 : System.IComparable<Real64>
    {
        public static readonly Real64 OnePointFive = new Real64(Real.One + Real.Half);

        public readonly Real Value;

        public Real64(Real value)
        {
            Value = value;
        }

        public static implicit operator Real64(Real value) => new Real64(value);
        public static implicit operator Real64(int value) => new Real64(value);
        public static implicit operator Real64(float value) => new Real64((Real)value);
        public static explicit operator Real64(double value) => new Real64((Real)value);
        public static implicit operator Real(Real64 value) => value.Value;

        public static bool operator <(Real64 a, Real64 b) => a.Value < b.Value;
        public static bool operator >(Real64 a, Real64 b) => a.Value > b.Value;
        public static bool operator <=(Real64 a, Real64 b) => a.Value <= b.Value;
        public static bool operator >=(Real64 a, Real64 b) => a.Value >= b.Value;

        public int CompareTo(Real64 other) => Value.CompareTo(other.Value);
    }
}
