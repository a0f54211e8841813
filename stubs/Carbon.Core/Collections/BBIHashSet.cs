// Stands in for the absent engine: hash set iterated in insertion order.
namespace Carbon.Core.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class BBIHashSet<T> : IEnumerable<T>
    {
        private readonly Collection<T> mItems;
        private readonly Dictionary<T, int> mIndices;

        public BBIHashSet()
            : this(4)
        {
        }

        public BBIHashSet(int capacity)
        {
            mItems = new Collection<T>(capacity);
            mIndices = new Dictionary<T, int>(capacity);
        }

        public BBIHashSet(int capacity, Func<int> hashSeed, Func<T, T> keySelector)
            : this(capacity)
        {
        }

        public int Count => mItems.Count;

        public T this[int index] => mItems[index];

        public bool Add(T item)
        {
            if (mIndices.ContainsKey(item))
            {
                return false;
            }

            mIndices.Add(item, mItems.Count);
            mItems.Add(item);
            return true;
        }

        public void AddCollection(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public bool Contains(T item) => mIndices.ContainsKey(item);

        // The last item takes the removed one's place.
        public bool Remove(T item)
        {
            if (!mIndices.TryGetValue(item, out int index))
            {
                return false;
            }

            int last = mItems.Count - 1;
            if (index != last)
            {
                T moved = mItems[last];
                mItems[index] = moved;
                mIndices[moved] = index;
            }
            mItems.RemoveAt(last);
            mIndices.Remove(item);
            return true;
        }

        public void Clear()
        {
            mItems.Clear();
            mIndices.Clear();
        }

        public void Release() => Clear();

        public Collection<T>.Enumerator GetEnumerator() => mItems.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
