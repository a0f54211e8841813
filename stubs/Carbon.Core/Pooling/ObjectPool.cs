// Stands in for the absent engine: pool that makes its objects with a given factory, reuses released ones and knows which are out.
namespace Carbon.Core.Pooling
{
    using System;
    using System.Collections.Generic;

    public class ObjectPool<T> : IDisposable, IReservedItems
    {
        private static ObjectPool<T> sStatic;

        protected readonly Stack<T> mFree = new Stack<T>();
        protected readonly HashSet<T> mReserved = new HashSet<T>(
            typeof(T).IsValueType ? EqualityComparer<T>.Default : (IEqualityComparer<T>)(object)ReferenceEqualityComparer.Instance);
        protected Func<T> mFactory;
        protected Action<T> mReleaser;

        public ObjectPool(Func<T> factory)
        {
            mFactory = factory ?? Activator.CreateInstance<T>;
        }

        // One pool per item type, shared by every caller.
        public static ObjectPool<T> Static => sStatic ??= new ObjectPool<T>(null);

        public int Count => mFree.Count;

        // Last released, first handed out again; a new object only when none is free.
        public T Obtain()
        {
            T item = mFree.Count > 0 ? mFree.Pop() : mFactory();
            mReserved.Add(item);
            return item;
        }

        // Makes free objects until at least capacity of them wait in the pool.
        public void EnsureCapacity(int capacity)
        {
            while (mFree.Count < capacity)
            {
                mFree.Push(mFactory());
            }
        }

        public T Acquire() => Obtain();

        public T Get() => Obtain();

        public void Release(T item)
        {
            mReleaser?.Invoke(item);
            mReserved.Remove(item);
            mFree.Push(item);
        }

        public void Return(T item) => Release(item);

        public bool IsReserved(T item) => mReserved.Contains(item);

        System.Collections.IEnumerable IReservedItems.ReservedItems => mReserved;

        public void Clear()
        {
            mFree.Clear();
            mReserved.Clear();
        }

        public void Dispose() => Clear();
    }
}
