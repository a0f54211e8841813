// Stands in for the absent engine: convex polygon, corners in counter-clockwise order.
namespace Carbon.Core.Numerics.Q64
{
    using System.Collections.Generic;

    public sealed class ConvexPolygon
    {
        private readonly List<Vector2> mCorners;

        private ConvexPolygon(int capacity)
        {
            mCorners = new List<Vector2>(capacity);
        }

        public static ConvexPolygon Reserve(int capacity) => new ConvexPolygon(capacity);

        public void Clear() => mCorners.Clear();

        public void Add(Vector2 corner) => mCorners.Add(corner);

        public Rect GetAxisAlignedBoundingBox()
        {
            if (mCorners.Count == 0)
            {
                return Rect.Zero;
            }

            Vector2 min = mCorners[0];
            Vector2 max = mCorners[0];
            foreach (Vector2 corner in mCorners)
            {
                min = new Vector2(Real.Min(min.X, corner.X), Real.Min(min.Y, corner.Y));
                max = new Vector2(Real.Max(max.X, corner.X), Real.Max(max.Y, corner.Y));
            }

            return Rect.Create(min, max);
        }

        // True when the circle touches the polygon: its centre is inside, or closer than the radius to an edge.
        public bool IsOverlappedBy(Circle circle)
        {
            int count = mCorners.Count;
            if (count == 0)
            {
                return false;
            }

            bool inside = count >= 3;
            Real sqrRadius = circle.Radius * circle.Radius;
            for (int i = 0; i < count; i++)
            {
                Vector2 a = mCorners[i];
                Vector2 b = mCorners[(i + 1) % count];
                Vector2 edge = b - a;
                Vector2 toCenter = circle.Center - a;
                if (edge.X * toCenter.Y - edge.Y * toCenter.X < Real.Zero)
                {
                    inside = false;
                }

                Real edgeSqr = Vector2.Dot(edge, edge);
                Real t = edgeSqr == Real.Zero ? Real.Zero : Real.Clamp(Vector2.Dot(toCenter, edge) / edgeSqr, Real.Zero, Real.One);
                if (Vector2.SqrDistance(a + edge * t, circle.Center) <= sqrRadius)
                {
                    return true;
                }
            }

            return inside;
        }
    }
}
