// Stands in for the absent engine: values kept in the order of a key each value gives, added and
// removed through a buffer that takes effect at once here.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    public sealed class BufferedSortedCollection<TKey, TValue>
    {
        private readonly Func<TValue, TKey> mKeyOf;
        private readonly List<TKey> mKeys = new List<TKey>();
        private readonly List<TValue> mValues = new List<TValue>();

        public BufferedSortedCollection(Func<TValue, TKey> keyOf)
        {
            mKeyOf = keyOf;
        }

        public int Count => mValues.Count;

        public TValue this[uint index] => mValues[(int)index];

        public TValue this[int index] => mValues[index];

        public void Add(TValue value)
        {
            TKey key = mKeyOf(value);
            int index = mKeys.BinarySearch(key);
            index = index < 0 ? ~index : index + 1;
            mKeys.Insert(index, key);
            mValues.Insert(index, value);
        }

        public bool Remove(TValue value)
        {
            int index = mValues.IndexOf(value);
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
    }
}
