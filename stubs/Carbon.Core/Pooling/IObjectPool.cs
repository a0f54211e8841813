// Stands in for the absent engine: a pool seen without its item type, and the pool of one type behind it.
namespace Carbon.Core.Pooling
{
    using System;
    using System.Collections.Generic;

    public interface IObjectPool
    {
        T GetObject<T>();

        object GetObject(Type type);
    }

    public class PerTypeObjectPool<TItem> : IObjectPool
        where TItem : new()
    {
        private readonly Stack<TItem> mFree;

        public PerTypeObjectPool(int capacity)
        {
            mFree = new Stack<TItem>(capacity);
        }

        public T GetObject<T>() => (T)GetObject(typeof(T));

        public object GetObject(Type type)
        {
            if (type != typeof(TItem))
            {
                throw new ArgumentException("This pool holds " + typeof(TItem).Name + ", not " + type.Name + ".", nameof(type));
            }

            return mFree.Count > 0 ? mFree.Pop() : new TItem();
        }
    }
}
