// Stands in for the absent engine: spatial partition of items by rectangle.
namespace Carbon.Core.Collections
{
    public class QuadTree<T>
    {
    }
}
