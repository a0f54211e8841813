// Stands in for the absent engine: two values stored in a fixed order.
namespace Carbon.Core.Collections
{
    public struct SortedPair<T>
    {
    }

    public struct KeyValueTuple<TKey, TValue>
    {
    }
}
