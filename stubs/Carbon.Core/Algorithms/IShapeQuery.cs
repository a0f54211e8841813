// Stands in for the absent engine: a shape that can be tested against circles.
namespace Carbon.Core.Algorithms
{
    using Carbon.Core.Numerics.Q64;

    public interface IShapeQuery
    {
        bool Overlaps(Circle circle);
    }
}
