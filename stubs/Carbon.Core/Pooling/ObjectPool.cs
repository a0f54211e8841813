// Stands in for the absent engine: pool that makes its objects with a given factory and reuses released ones.
namespace Carbon.Core.Pooling
{
    using System;
    using System.Collections.Generic;

    public class ObjectPool<T>
    {
        private readonly Stack<T> mFree = new Stack<T>();
        private readonly Func<T> mFactory;

        public ObjectPool(Func<T> factory)
        {
            mFactory = factory;
        }

        public T Obtain() => mFree.Count > 0 ? mFree.Pop() : mFactory();

        public void Release(T item) => mFree.Push(item);
    }
}
