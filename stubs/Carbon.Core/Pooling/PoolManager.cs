// Stands in for the absent engine: one pool per registered type.
namespace Carbon.Core.Pooling
{
    using System;
    using System.Collections.Generic;

    public class PoolManager : IDisposable
    {
        private readonly Dictionary<Type, object> mPools = new Dictionary<Type, object>();

        public PoolManager()
        {
        }

        public PoolManager(object poolConfig, int maxInstancesPerOwner = 0)
        {
        }

        public void Register<T>()
        {
            if (!mPools.ContainsKey(typeof(T)))
            {
                mPools.Add(typeof(T), new StackPool<T>());
            }
        }

        // Registers a pool made elsewhere, in place of any pool of that type.
        public void AddPool<T>(StackPool<T> pool) => mPools[typeof(T)] = pool;

        public bool TryGetPool<T>(out StackPool<T> pool)
        {
            mPools.TryGetValue(typeof(T), out object found);
            pool = found as StackPool<T>;
            return pool != null;
        }

        public void Dispose() => mPools.Clear();
    }
}
