// Stands in for the absent engine: a read-only view of a collection, and pooled scratch collections
// that go back to their pool when disposed.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Collections
{
    public readonly struct ReadonlyCollection<T>
    {
        private readonly Collection<T> mCollection;

        public ReadonlyCollection(Collection<T> collection)
        {
            mCollection = collection;
        }

        public int Count => mCollection?.Count ?? 0;

        public T this[int index] => mCollection[index];

        public Collection<T>.Enumerator GetEnumerator() => (mCollection ?? sEmpty).GetEnumerator();

        private static readonly Collection<T> sEmpty = new Collection<T>();
    }

    public static class Pools
    {
        public static class Collections<T>
        {
            private static readonly Stack<Collection<T>> sFree = new Stack<Collection<T>>();

            public static PooledCollection Reserve()
            {
                Collection<T> collection;
                lock (sFree)
                {
                    collection = sFree.Count > 0 ? sFree.Pop() : new Collection<T>();
                }
                return new PooledCollection(collection);
            }

            // A scratch collection holding a copy of the items.
            public static PooledCollection Reserve(Collection<T> items)
            {
                PooledCollection pooled = Reserve();
                pooled.Collection.AddRange(items);
                return pooled;
            }

            public readonly struct PooledCollection : IDisposable
            {
                public readonly Collection<T> Collection;

                public PooledCollection(Collection<T> collection)
                {
                    Collection = collection;
                }

                public ReadonlyCollection<T> ReadonlyCollection => new ReadonlyCollection<T>(Collection);

                public void Dispose()
                {
                    Collection.Clear();
                    lock (sFree)
                    {
                        sFree.Push(Collection);
                    }
                }
            }
        }
    }
}
