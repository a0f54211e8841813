// Stands in for the absent engine: small value pairs.
namespace Carbon.Core.Collections
{
    public struct SortedPair<T>
    {
        public T A { get; }

        public T B { get; }

        // Orders the two values so that the same pair reads the same whatever order it was made in.
        public SortedPair(T first, T second, System.Collections.Generic.IComparer<T> comparer)
        {
            bool inOrder = comparer.Compare(first, second) <= 0;
            A = inOrder ? first : second;
            B = inOrder ? second : first;
        }
    }

    public struct KeyValueTuple<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;
    }
}
