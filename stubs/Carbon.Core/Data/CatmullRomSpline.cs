// Stands in for the absent engine: a level spline through its control points, interpolated Catmull-Rom.
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Data
{
    public sealed class CatmullRomSpline
    {
        public SplineID ID { get; set; }
        public Vector3[] Points { get; set; }

        private bool mTraversedFirstPoint;

        // The spline's first point (marked traversed once a mover has passed it).
        public ParametrizedSplinePoint RootSplinePoint =>
            new ParametrizedSplinePoint(0, Real.Zero) { ParametrizedSpline = this, TraversedFirstPoint = mTraversedFirstPoint };

        // The spline's last point.
        public ParametrizedSplinePoint EndSplinePoint =>
            new ParametrizedSplinePoint(System.Math.Max((Points?.Length ?? 1) - 1, 0), Real.Zero) { ParametrizedSpline = this, TraversedFirstPoint = true };

        public void SetTraversedFirstPoint(ParametrizedSplinePoint point)
        {
            if (point.Index == 0 && point.Weight == Real.Zero)
            {
                mTraversedFirstPoint = true;
            }
        }

        // The place on the spline nearest the position (on the ground plane), sampled sixteen
        // times along each segment.
        public ParametrizedSplinePoint GetParameterForClosestPositionOnSpline(Vector3 position)
        {
            ParametrizedSplinePoint best = RootSplinePoint;
            Real bestSqrDistance = Real.MaxValue;
            int segments = System.Math.Max((Points?.Length ?? 1) - 1, 0);
            for (int index = 0; index <= segments; ++index)
            {
                int samples = index == segments ? 1 : 16;
                for (int sample = 0; sample < samples; ++sample)
                {
                    var point = new ParametrizedSplinePoint(index, (Real)sample / 16) { ParametrizedSpline = this, TraversedFirstPoint = true };
                    Real sqrDistance = (GetPosition(point).XZ - position.XZ).SqrMagnitude;
                    if (sqrDistance < bestSqrDistance)
                    {
                        best = point;
                        bestSqrDistance = sqrDistance;
                    }
                }
            }
            return best;
        }

        // The point at Weight (0..1) along the segment from Points[Index] to Points[Index + 1]; the end
        // points stand in for the missing neighbours of the first and last segment.
        public Vector3 GetPosition(ParametrizedSplinePoint point)
        {
            Vector3[] points = Points;
            if (points == null || points.Length == 0)
            {
                return Vector3.Zero;
            }
            int last = points.Length - 1;
            int i = System.Math.Clamp(point.Index, 0, last);
            Vector3 p0 = points[System.Math.Max(i - 1, 0)];
            Vector3 p1 = points[i];
            Vector3 p2 = points[System.Math.Min(i + 1, last)];
            Vector3 p3 = points[System.Math.Min(i + 2, last)];

            Real t = point.Weight;
            Real t2 = t * t;
            Real t3 = t2 * t;
            Real w0 = (t2 * 2 - t3 - t) / 2;
            Real w1 = (t3 * 3 - t2 * 5 + 2) / 2;
            Real w2 = (t2 * 4 + t - t3 * 3) / 2;
            Real w3 = (t3 - t2) / 2;
            return p0 * w0 + p1 * w1 + p2 * w2 + p3 * w3;
        }
    }
}
