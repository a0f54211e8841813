// Stands in for the absent engine: an angle in radians.
namespace Carbon.Core.Numerics.Q64
{
    public readonly struct AngleRadians
    {
        public readonly Real Value;

        public AngleRadians(Real value)
        {
            Value = value;
        }

        public static AngleRadians operator +(AngleRadians a, AngleRadians b) => new AngleRadians(a.Value + b.Value);

        public static AngleRadians operator -(AngleRadians a, AngleRadians b) => new AngleRadians(a.Value - b.Value);
    }
}
