// Stands in for the absent engine: key/value pairs kept in key order (insertion order when the key type has no order).
namespace Carbon.Core.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Carbon.Core.Memory;

    public class SortedCollection<TKey, TValue> : IEnumerable<SortedCollection<TKey, TValue>.Pair>
    {
        private readonly List<TKey> mKeys;
        private readonly List<TValue> mValues;
        private readonly IComparer<TKey> mComparer;
        private readonly int mCapacity;

        public SortedCollection()
            : this(0, null)
        {
        }

        public SortedCollection(string name)
            : this(0, null)
        {
        }

        public SortedCollection(int capacity, MemoryTag memoryTag)
            : this(capacity, null)
        {
        }

        public SortedCollection(int capacity, IComparer<TKey> comparer)
        {
            mCapacity = capacity > 0 ? capacity : int.MaxValue;
            mKeys = new List<TKey>(Math.Max(capacity, 0));
            mValues = new List<TValue>(Math.Max(capacity, 0));
            bool ordered = typeof(IComparable<TKey>).IsAssignableFrom(typeof(TKey)) || typeof(IComparable).IsAssignableFrom(typeof(TKey));
            mComparer = comparer ?? (ordered ? Comparer<TKey>.Default : null);
        }

        public ushort Count => (ushort)mKeys.Count;

        public bool IsEmpty => mKeys.Count == 0;

        public bool IsFull => mKeys.Count >= mCapacity;

        public IReadOnlyList<TKey> Keys => mKeys;

        public IReadOnlyList<TValue> Values => mValues;

        public TValue this[TKey key]
        {
            get => GetValue(key);
            set
            {
                int index = Find(key);
                if (index >= 0)
                {
                    mValues[index] = value;
                }
                else
                {
                    Insert(~index, key, value);
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            int index = Find(key);
            if (index >= 0)
            {
                throw new ArgumentException("An item with the same key has already been added.", nameof(key));
            }

            Insert(~index, key, value);
        }

        // Adds the key with the value, or gives a key already held the value; the record names what
        // asked for it (the consistency record or the event), which the map does not keep.
        public void Add(TKey key, TValue value, object record)
        {
            this[key] = value;
        }

        // Adds the key with no value; a key already held keeps its value.
        public void Add(TKey key, object record)
        {
            if (Find(key) < 0)
            {
                Insert(~Find(key), key, default);
            }
        }

        // Adds each of the keys with no value (as Add(key, record)).
        public void AddCollection(IEnumerable<TKey> keys, object record)
        {
            if (keys == null)
            {
                return;
            }
            foreach (TKey key in keys)
            {
                Add(key, record);
            }
        }

        public bool Remove(TKey key)
        {
            int index = Find(key);
            if (index < 0)
            {
                return false;
            }

            mKeys.RemoveAt(index);
            mValues.RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            mKeys.Clear();
            mValues.Clear();
        }

        public bool ContainsKey(TKey key) => Find(key) >= 0;

        public bool TryGetIndexOf(TKey key, out int index)
        {
            index = Find(key);
            return index >= 0;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = Find(key);
            value = index >= 0 ? mValues[index] : default;
            return index >= 0;
        }

        public TValue GetValue(TKey key)
        {
            int index = Find(key);
            if (index < 0)
            {
                throw new KeyNotFoundException(key?.ToString());
            }

            return mValues[index];
        }

        // The value of the key, or the type's default when the key is absent.
        public TValue Get(TKey key) => TryGetValue(key, out TValue value) ? value : default;

        public TKey GetKeyAtIndex(int index) => mKeys[index];

        public TValue GetValueAtIndex(int index) => mValues[index];

        public Pair GetNodeAtUnsafe(int index) => new Pair(mKeys[index], mValues[index]);

        public Collection<Pair> GetRange(int start, int count)
        {
            Collection<Pair> range = new Collection<Pair>(count);
            for (int i = start; i < start + count; ++i)
            {
                range.Add(new Pair(mKeys[i], mValues[i]));
            }

            return range;
        }

        public IEnumerator<Pair> GetEnumerator()
        {
            for (int i = 0; i < mKeys.Count; ++i)
            {
                yield return new Pair(mKeys[i], mValues[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private int Find(TKey key)
        {
            if (mComparer != null)
            {
                int low = 0;
                int high = mKeys.Count - 1;
                while (low <= high)
                {
                    int middle = low + ((high - low) >> 1);
                    int order = mComparer.Compare(mKeys[middle], key);
                    if (order == 0)
                    {
                        return middle;
                    }

                    if (order < 0)
                    {
                        low = middle + 1;
                    }
                    else
                    {
                        high = middle - 1;
                    }
                }

                return ~low;
            }

            int found = mKeys.IndexOf(key);
            return found >= 0 ? found : ~mKeys.Count;
        }

        private void Insert(int index, TKey key, TValue value)
        {
            mKeys.Insert(index, key);
            mValues.Insert(index, value);
        }

        // The index of the key, or a negative number when it is absent.
        protected int IndexOfKey(TKey key) => Find(key);

        // Reads and writes run on one thread here, so the read lock has nothing to guard.
        protected void SortedCollectionReadLock()
        {
        }

        protected void SortedCollectionReadUnlock()
        {
        }

        public readonly struct Pair
        {
            public readonly TKey Key;
            public readonly TValue Value;

            public Pair(TKey key, TValue value)
            {
                Key = key;
                Value = value;
            }
        }
    }
}
