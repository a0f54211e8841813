// Stands in for the absent engine: pool that hands out objects and takes them back, last in first out.
namespace Carbon.Core.Pooling
{
    using System;
    using System.Collections.Generic;

    public class StackPool<T>
    {
        public static readonly StackPool<T> Shared = new StackPool<T>();

        private readonly Stack<T> mFree = new Stack<T>();
        private readonly Func<T> mFactory;

        public StackPool()
            : this(null, 0)
        {
        }

        public StackPool(int capacity, int growth = 0)
            : this(null, capacity)
        {
        }

        public StackPool(StackPoolSettings<T> settings)
            : this(null, settings.Capacity)
        {
        }

        public StackPool(string name, Func<T> factory, int capacity, int growth)
            : this(factory, capacity)
        {
        }

        public StackPool(Func<T> factory, int capacity = 0)
        {
            mFactory = factory ?? Activator.CreateInstance<T>;
            Reset(capacity);
        }

        public int Count => mFree.Count;

        public T Reserve() => mFree.Count > 0 ? mFree.Pop() : mFactory();

        public void Release(T item) => mFree.Push(item);

        public void Clear() => mFree.Clear();

        public void Reset(int capacity)
        {
            mFree.Clear();
            for (int i = 0; i < capacity; ++i)
            {
                mFree.Push(mFactory());
            }
        }

        public void Shutdown(bool clear = true) => mFree.Clear();
    }

    public struct StackPoolSettings<T>
    {
        public readonly int Capacity;
        public readonly int Growth;
        public readonly bool Strict;

        public StackPoolSettings(int capacity, int growth, bool strict)
        {
            Capacity = capacity;
            Growth = growth;
            Strict = strict;
        }
    }
}
