// Stands in for the absent engine: small value pairs.
namespace Carbon.Core.Collections
{
    public struct SortedPair<T>
    {
        public T A { get; }

        public T B { get; }
    }

    public struct KeyValueTuple<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;
    }
}
