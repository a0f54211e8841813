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

        public ParametrizedSplinePoint(int index, Real weight)
        {
            Index = index;
            Weight = weight;
        }
    }
}
