// Stands in for the absent engine: a shape that can be tested against circles.
namespace Carbon.Core.Algorithms
{
    using Carbon.Core.Numerics.Q64;

    public interface IShapeQuery
    {
        // The rectangle that holds the whole shape: a coarse first pass before Overlaps.
        Rect BoundingRectangle { get; }

        bool Overlaps(Circle circle);
    }

    // The square that holds a circle of the given radius around a point.
    public static class BoundingRectangle
    {
        public static Rect From(Vector2 center, Real radius) => new Rect(center, radius + radius, radius + radius);
    }
}
