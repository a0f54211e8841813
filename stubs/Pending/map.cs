// Stands in for the absent engine: temporary; replaced by the numerics and collections parts at merge.
// Only the members that the map stand-in uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    public class Collection<T> : IEnumerable<T>
    {
        private readonly List<T> mItems = new List<T>();

        public int Count => mItems.Count;
        public T this[int index] => mItems[index];
        public void Add(T item) => mItems.Add(item);
        public void Clear() => mItems.Clear();
        public List<T>.Enumerator GetEnumerator() => mItems.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => mItems.GetEnumerator();
    }
}

namespace Carbon.Core.Algorithms
{
    public interface IPredicate<T>
    {
        bool Invoke(T value);
    }
}
