// Stands in for the absent engine: growable list kept in insertion order, with a shared pool of instances.
namespace Carbon.Core.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Carbon.Core.Memory;
    using Carbon.Core.Pooling;

    public class Collection<T> : IEnumerable<T>, IReleasable, IDisposable
    {
        public delegate int ComparisonComparer(T left, T right);

        private const int kDefaultCapacity = 4;

        private static readonly Stack<Collection<T>> sPool = new Stack<Collection<T>>();

        private T[] mItems;
        private int mCount;
        private bool mIsInPool;

        public Collection()
            : this(kDefaultCapacity)
        {
        }

        public Collection(int capacity)
        {
            mItems = new T[Math.Max(capacity, 1)];
        }

        public Collection(int capacity, MemoryTag memoryTag)
            : this(capacity)
        {
        }

        public int Count => mCount;

        public bool IsEmpty => mCount == 0;

        public int Capacity => mItems.Length;

        public T[] Data => mItems;

        public ref T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)mCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                return ref mItems[index];
            }
        }

        public static Collection<T> Create(string name = null) => new Collection<T>();

        public static Collection<T> Reserve(int capacity = kDefaultCapacity)
        {
            Collection<T> collection = sPool.Count > 0 ? sPool.Pop() : new Collection<T>(capacity);
            collection.mIsInPool = false;
            collection.EnsureCapacity(capacity);
            return collection;
        }

        public void Release()
        {
            if (mIsInPool)
            {
                return;
            }

            Clear();
            mIsInPool = true;
            sPool.Push(this);
        }

        public void Dispose() => Release();

        public void Add(T item)
        {
            EnsureCapacity(mCount + 1);
            mItems[mCount++] = item;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public void CopyFrom(Collection<T> other)
        {
            Clear();
            EnsureCapacity(other.mCount);
            Array.Copy(other.mItems, mItems, other.mCount);
            mCount = other.mCount;
        }

        public Collection<T> Clone()
        {
            Collection<T> clone = new Collection<T>(mCount);
            clone.CopyFrom(this);
            return clone;
        }

        public void Clear(bool clearMemory = true)
        {
            if (clearMemory)
            {
                Array.Clear(mItems, 0, mCount);
            }

            mCount = 0;
        }

        public int IndexOf(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < mCount; ++i)
            {
                if (comparer.Equals(mItems[i], item))
                {
                    return i;
                }
            }

            return -1;
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)mCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            --mCount;
            Array.Copy(mItems, index + 1, mItems, index, mCount - index);
            mItems[mCount] = default;
        }

        public void RemoveAtSwap(int index)
        {
            if ((uint)index >= (uint)mCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            --mCount;
            mItems[index] = mItems[mCount];
            mItems[mCount] = default;
        }

        public void RemoveAtFast(int index) => RemoveAtSwap(index);

        public void SwapRemoveAt(int index) => RemoveAtSwap(index);

        public T PopLast()
        {
            T item = mItems[mCount - 1];
            RemoveAt(mCount - 1);
            return item;
        }

        public void Sort(IComparer<T> comparer) => Array.Sort(mItems, 0, mCount, comparer);

        public void Sort(ComparisonComparer comparer) => Sort(Comparer<T>.Create((a, b) => comparer(a, b)));

        public T[] ToArray()
        {
            T[] array = new T[mCount];
            Array.Copy(mItems, array, mCount);
            return array;
        }

        public void EnsureCapacity(int capacity)
        {
            if (capacity > mItems.Length)
            {
                Array.Resize(ref mItems, Math.Max(capacity, mItems.Length * 2));
            }
        }

        public void Trim()
        {
            if (mItems.Length > mCount)
            {
                Array.Resize(ref mItems, Math.Max(mCount, 1));
            }
        }

        public int GetChecksum()
        {
            int checksum = mCount;
            for (int i = 0; i < mCount; ++i)
            {
                checksum = checksum * 31 + (mItems[i] is ValueType ? mItems[i].GetHashCode() : 0);
            }

            return checksum;
        }

        public Enumerator GetEnumerator() => new Enumerator(this);

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static class PooledCollection
        {
            public static void Ignore(Collection<T> collection) => collection.Release();
        }

        public struct Enumerator : IEnumerator<T>
        {
            private readonly Collection<T> mCollection;
            private int mIndex;

            public Enumerator(Collection<T> collection)
            {
                mCollection = collection;
                mIndex = -1;
            }

            public T Current => mCollection.mItems[mIndex];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++mIndex < mCollection.mCount;

            public void Reset() => mIndex = -1;

            public void Dispose()
            {
            }
        }
    }
}
