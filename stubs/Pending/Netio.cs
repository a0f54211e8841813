// Stands in for the absent engine. temporary; replaced by the numerics, collections, entities and core parts at merge.
using System.Collections.Generic;

namespace Carbon.Core.Numerics.Q64
{
    public struct Real
    {
        private long mRaw;

        public static Real UnsafeFromFloat(float value) => new Real { mRaw = (long)(value * 4294967296.0) };
        public static float UnsafeFloatValue(Real value) => (float)(value.mRaw / 4294967296.0);
    }

    public struct Vector3
    {
    }
}

namespace Carbon.Core.Entities
{
    public struct Entity<TEntity>
    {
    }
}

namespace Carbon.Core.Collections
{
    public class Collection<T>
    {
        private readonly List<T> mItems = new List<T>();

        public int Count => mItems.Count;
        public T this[int index] => mItems[index];
        public void Add(T item) => mItems.Add(item);
        public void Clear() => mItems.Clear();
    }
}

namespace Carbon.Core
{
    public struct Path<TPathSystem>
    {
    }

    public struct HostPathSystem
    {
    }
}
