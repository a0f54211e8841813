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

        // The items reserved and not yet released from every pool whose items are T (or derive
        // from it), pool by pool in the order the pools were registered; a list of its own, so the
        // caller may release them while it goes through it.
        public List<T> GetActiveInstancesOf<T>()
        {
            var active = new List<T>();
            foreach (object pool in mPools.Values)
            {
                if (pool is IReservedItems reserved)
                {
                    foreach (object item in reserved.ReservedItems)
                    {
                        if (item is T instance)
                        {
                            active.Add(instance);
                        }
                    }
                }
            }
            return active;
        }

        public void Dispose() => mPools.Clear();
    }

    // A pool's items that are out (reserved and not yet released).
    internal interface IReservedItems
    {
        System.Collections.IEnumerable ReservedItems { get; }
    }
}
