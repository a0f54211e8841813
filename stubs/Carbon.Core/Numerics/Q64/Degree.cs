// Stands in for the absent engine: an angle given in degrees.
namespace Carbon.Core.Numerics.Q64
{
    public readonly struct Degree
    {
        public readonly Real Value;

        public Degree(Real value)
        {
            Value = value;
        }

        public Real Radians => Value * Real.DegToRad;
    }
}
