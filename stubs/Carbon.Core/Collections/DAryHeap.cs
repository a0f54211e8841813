// Stands in for the absent engine: d-ary min-heap.
namespace Carbon.Core.Collections
{
    public class DAryHeap<T>
    {
    }
}
