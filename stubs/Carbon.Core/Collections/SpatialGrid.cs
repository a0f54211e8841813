// Stands in for the absent engine: uniform grid of items by position.
namespace Carbon.Core.Collections
{
    public class SpatialGrid<T>
    {
    }
}
