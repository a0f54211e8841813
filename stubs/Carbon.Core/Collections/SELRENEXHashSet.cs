// Stands in for the absent engine: hash set with stable slot indices, iterated in insertion order.
namespace Carbon.Core.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class SELRENEXHashSet<T> : IEnumerable<T>
    {
        public const int kInvalidIndex = -1;
        public const int kDefaultCapacity = 16;

        private readonly Dictionary<T, int> mSlots;
        private T[] mElements;
        private bool[] mUsedFields;

        public SELRENEXHashSet()
            : this(kDefaultCapacity)
        {
        }

        public SELRENEXHashSet(int capacity)
        {
            capacity = Math.Max(capacity, 1);
            mSlots = new Dictionary<T, int>(capacity);
            mElements = new T[capacity];
            mUsedFields = new bool[capacity];
            Data = new Collection<int>(capacity);
        }

        public Collection<int> Data { get; }

        public T[] Elements => mElements;

        public bool[] UsedFields => mUsedFields;

        public int Count => Data.Count;

        public int Add(T item)
        {
            if (mSlots.ContainsKey(item))
            {
                return kInvalidIndex;
            }

            // The first free slot: a removed item's slot is taken again.
            int slot = Array.IndexOf(mUsedFields, false);
            if (slot < 0)
            {
                slot = mElements.Length;
            }
            if (slot == mElements.Length)
            {
                Array.Resize(ref mElements, slot * 2);
                Array.Resize(ref mUsedFields, slot * 2);
            }

            mSlots.Add(item, slot);
            mElements[slot] = item;
            mUsedFields[slot] = true;
            Data.Add(slot);
            return slot;
        }

        public bool TryAdd(T item) => Add(item) != kInvalidIndex;

        public bool Contains(T item) => mSlots.ContainsKey(item);

        // Frees the item's slot; the others keep theirs. False when the item was not in the set.
        public bool Remove(T item)
        {
            if (!mSlots.TryGetValue(item, out int slot))
            {
                return false;
            }

            mSlots.Remove(item);
            mElements[slot] = default;
            mUsedFields[slot] = false;
            Data.Remove(slot);
            return true;
        }

        public void Clear()
        {
            mSlots.Clear();
            Array.Clear(mElements, 0, mElements.Length);
            Array.Clear(mUsedFields, 0, mUsedFields.Length);
            Data.Clear();
        }

        public int GetChecksum()
        {
            int checksum = Count;
            for (int i = 0; i < Data.Count; ++i)
            {
                checksum = checksum * 31 + Data[i];
            }

            return checksum;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Data.Count; ++i)
            {
                yield return mElements[Data[i]];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
