// Stands in for the absent engine: a place on a spline, as a segment index and a weight along it, and the
// spline it lies on.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Data
{
    public struct ParametrizedSplinePoint
    {
        public static readonly ParametrizedSplinePoint Zero = default;

        public int Index;
        public Real Weight;
        public CatmullRomSpline ParametrizedSpline;
        // Whether a mover has passed the spline's first point on its way along it.
        public bool TraversedFirstPoint;

        public ParametrizedSplinePoint(int index, Real weight)
        {
            Index = index;
            Weight = weight;
        }

        // Places on a spline are ordered by segment, then by weight along it.
        public static bool operator >=(ParametrizedSplinePoint a, ParametrizedSplinePoint b) => a.Index > b.Index || (a.Index == b.Index && a.Weight >= b.Weight);
        public static bool operator <=(ParametrizedSplinePoint a, ParametrizedSplinePoint b) => b >= a;
        public static bool operator ==(ParametrizedSplinePoint a, ParametrizedSplinePoint b) => a.Index == b.Index && a.Weight == b.Weight;
        public static bool operator !=(ParametrizedSplinePoint a, ParametrizedSplinePoint b) => !(a == b);
        public override bool Equals(object obj) => obj is ParametrizedSplinePoint other && this == other;
        public override int GetHashCode() => Index * 31 + Weight.GetHashCode();
    }
}
