// Stands in for the absent engine: growable list kept in insertion order, with a shared pool of instances.
namespace Carbon.Core.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Carbon.Core.Memory;
    using Carbon.Core.Pooling;

    public class Collection<T> : ICollection<T>, IReleasable, IDisposable
    {
        public delegate int ComparisonComparer(T left, T right);

        private const int kDefaultCapacity = 4;

        private static readonly Stack<Collection<T>> sPool = new Stack<Collection<T>>();

        // Empty sentinel, for "no collection given".
        public static readonly Collection<T> None = new Collection<T>(0);

        [ThreadStatic]
        private static Collection<T> sRemovedScratchpad;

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
            Initial = capacity;
        }

        public Collection(string name)
            : this(kDefaultCapacity)
        {
        }

        public Collection(int capacity, MemoryTag memoryTag)
            : this(capacity)
        {
        }

        // A copy of another collection's items, in its order.
        public Collection(Collection<T> source)
            : this(source.Count)
        {
            for (int i = 0; i < source.Count; ++i)
            {
                Add(source[i]);
            }
        }

        public int Count => mCount;

        public int Length => mCount;

        public int Used => mCount;

        // The capacity the collection was made with.
        public int Initial { get; }

        public ReadOnlySpan<T> Items => new ReadOnlySpan<T>(mItems, 0, mCount);

        bool ICollection<T>.IsReadOnly => false;

        public bool IsEmpty => mCount == 0;

        public int Capacity => mItems.Length;

        public T[] Data => mItems;

        public ref T this[uint index] => ref this[(int)index];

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

        public void EnsureAndRelease() => Release();

        // Drops the items and any storage grown past the initial capacity.
        public void ReleaseReservedAllocation()
        {
            Clear();
            if (mItems.Length > Math.Max(Initial, 1))
            {
                mItems = new T[Math.Max(Initial, 1)];
            }
        }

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

        // Appends a slot and hands it out: an item left in it by a soft reset is reused, else a new one is made.
        public ref T Add()
        {
            EnsureCapacity(mCount + 1);
            ref T slot = ref mItems[mCount++];
            if (slot == null)
            {
                slot = Activator.CreateInstance<T>();
            }

            return ref slot;
        }

        public void AddLast(T item) => Add(item);

        public void AddAll(IEnumerable<T> items) => AddRange(items);

        public void Add(ReadonlyCollection<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public void EnsureAndAddRange(Collection<T> items)
        {
            EnsureCapacity(mCount + items.mCount);
            Array.Copy(items.mItems, 0, mItems, mCount, items.mCount);
            mCount += items.mCount;
        }

        public void AddRangeUnique(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                TryAdd(item);
            }
        }

        public void UnionWith(IEnumerable<T> items) => AddRangeUnique(items);

        // Adds the item unless it is already there.
        public bool TryAdd(T item)
        {
            if (Contains(item))
            {
                return false;
            }

            Add(item);
            return true;
        }

        // Grows the count by that many default items.
        public void ExpandUninitialized(int count)
        {
            EnsureCapacity(mCount + count);
            mCount += count;
        }

        public void Fill(T value) => Array.Fill(mItems, value, 0, mCount);

        // Calls the action on every item, in order, with the two arguments.
        public void ExecuteAll<TArg1, TArg2>(Action<T, TArg1, TArg2> action, TArg1 arg1, TArg2 arg2)
        {
            for (int i = 0; i < mCount; ++i)
            {
                action(mItems[i], arg1, arg2);
            }
        }

        public void CopyTo(Collection<T> destination) => destination.CopyFrom(this);

        public void CopyTo(T[] array, int arrayIndex) => Array.Copy(mItems, 0, array, arrayIndex, mCount);

        public void Copy(Collection<T> other) => CopyFrom(other);

        public void CopyFrom(Collection<T> other)
        {
            Clear();
            EnsureCapacity(other.mCount);
            Array.Copy(other.mItems, mItems, other.mCount);
            mCount = other.mCount;
        }


        public Collection<T> DeepClone() => Clone();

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

        // Empties the collection and keeps its storage as it is.
        public void SoftReset() => Clear(false);

        void ICollection<T>.Clear() => Clear();

        public bool NotEmpty() => mCount > 0;

        public bool HasElements => mCount > 0;

        // Makes room for the number of items.
        public void NotifyReservedCountChange(int count)
        {
            if (count > mItems.Length)
            {
                Array.Resize(ref mItems, count);
            }
        }

        public bool Full() => mCount == mItems.Length;

        public void Resize(int capacity) => EnsureCapacity(capacity);

        public T GetOrDefault(int index) => (uint)index < (uint)mCount ? mItems[index] : default;

        public T Find(Predicate<T> match)
        {
            for (int i = 0; i < mCount; ++i)
            {
                if (match(mItems[i]))
                {
                    return mItems[i];
                }
            }

            return default;
        }

        // The predicate gets each item, the other value and the item's index.
        public bool TrueForAll<TOther>(TOther other, Func<T, TOther, int, bool> predicate)
        {
            for (int i = 0; i < mCount; ++i)
            {
                if (!predicate(mItems[i], other, i))
                {
                    return false;
                }
            }

            return true;
        }

        public bool HasAny<TOther>(TOther other, Func<T, TOther, int, bool> predicate)
        {
            for (int i = 0; i < mCount; ++i)
            {
                if (predicate(mItems[i], other, i))
                {
                    return true;
                }
            }

            return false;
        }

        public void Traverse(Action<T> action)
        {
            for (int i = 0; i < mCount; ++i)
            {
                action(mItems[i]);
            }
        }

        public void ValidateIsEmpty()
        {
            if (mCount != 0)
            {
                throw new InvalidOperationException($"The collection holds {mCount} items; it should be empty.");
            }
        }

        public void ValidateCountIsEqualTo<TCount>(TCount expected)
            where TCount : IConvertible
        {
            if (mCount != expected.ToInt32(null))
            {
                throw new InvalidOperationException($"The collection holds {mCount} items, not {expected}.");
            }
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

        public void RemoveAtUnsafe(int index) => RemoveAt(index);

        public void RemoveLast() => RemoveAt(mCount - 1);

        public T DequeueHead()
        {
            T item = mItems[0];
            RemoveAt(0);
            return item;
        }

        public T TakeFromFront() => DequeueHead();

        public void RemoveRange(Collection<T> items)
        {
            for (int i = 0; i < items.mCount; ++i)
            {
                Remove(items.mItems[i]);
            }
        }

        // Removes the matching items and keeps the order of the others; returns how many went.
        public int RemoveAll(Predicate<T> match)
        {
            int kept = 0;
            for (int i = 0; i < mCount; ++i)
            {
                if (!match(mItems[i]))
                {
                    mItems[kept++] = mItems[i];
                }
            }

            int removed = mCount - kept;
            Array.Clear(mItems, kept, removed);
            mCount = kept;
            return removed;
        }

        // As RemoveAll; the removed items are appended, in order, to a scratchpad shared on this thread.
        public void RemoveIfAndAppendRemoved(Predicate<T> match, out Collection<T> removed)
        {
            removed = sRemovedScratchpad ??= new Collection<T>();
            int kept = 0;
            for (int i = 0; i < mCount; ++i)
            {
                if (match(mItems[i]))
                {
                    removed.Add(mItems[i]);
                }
                else
                {
                    mItems[kept++] = mItems[i];
                }
            }

            Array.Clear(mItems, kept, mCount - kept);
            mCount = kept;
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

        // Items of a type without an order keep theirs.
        public void Sort()
        {
            if (typeof(IComparable<T>).IsAssignableFrom(typeof(T)) || typeof(IComparable).IsAssignableFrom(typeof(T)))
            {
                Array.Sort(mItems, 0, mCount);
            }
        }
        public void Sort(IComparer<T> comparer) => Array.Sort(mItems, 0, mCount, comparer);

        public void Sort(ComparisonComparer comparer) => Sort(Comparer<T>.Create((a, b) => comparer(a, b)));

        // Fisher-Yates, drawing from the given deterministic generator.
        public void Shuffle(Carbon.Core.Numerics.Q64.Random random)
        {
            for (int i = mCount - 1; i > 0; --i)
            {
                int j = random.Next(i + 1);
                (mItems[i], mItems[j]) = (mItems[j], mItems[i]);
            }
        }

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

        // Items added inside the scope are dropped when it ends, so scopes on a shared scratchpad can nest.
        public Scope WithScope() => new Scope(this);

        public Enumerator GetEnumerator() => new Enumerator(this);

        public ConstListEnumerator GetConstEnumerator() => new ConstListEnumerator(this);

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static class PooledCollection
        {
            public static void Ignore(Collection<T> collection) => collection.Release();
        }

        public readonly struct Scope : IDisposable
        {
            private readonly Collection<T> mCollection;
            private readonly int mStartCount;

            public Scope(Collection<T> collection)
            {
                mCollection = collection;
                mStartCount = collection.mCount;
            }

            public void Dispose()
            {
                if (mCollection.mCount > mStartCount)
                {
                    Array.Clear(mCollection.mItems, mStartCount, mCollection.mCount - mStartCount);
                    mCollection.mCount = mStartCount;
                }
            }
        }

        // Reads the items in order without handing out references to them.
        public struct ConstListEnumerator
        {
            private readonly Collection<T> mCollection;
            private int mIndex;

            public ConstListEnumerator(Collection<T> collection)
            {
                mCollection = collection;
                mIndex = -1;
            }

            public T Current => mCollection.mItems[mIndex];

            public bool MoveNext() => ++mIndex < mCollection.mCount;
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

            public T Current => mCollection.mItems[mIndex < 0 ? 0 : mIndex];

            // For `for (e = c.GetEnumerator(); e.HasNext; e.Next())`: the element at the cursor
            // exists (the cursor starts at the first element).
            public bool HasNext => (mIndex < 0 ? 0 : mIndex) < mCollection.mCount;

            public void Next() => mIndex = (mIndex < 0 ? 0 : mIndex) + 1;

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++mIndex < mCollection.mCount;

            public void Reset() => mIndex = -1;

            public void Dispose()
            {
            }
        }

        public void Reset() => Clear();

        // Empties the collection and sets its storage back to the given capacity.
        public void Clear(int capacity)
        {
            mItems = new T[Math.Max(capacity, 1)];
            mCount = 0;
        }
    }
}
