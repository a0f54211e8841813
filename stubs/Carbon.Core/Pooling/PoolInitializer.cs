// Stands in for the absent engine: sets up a pooled type's pool in a pool manager, or takes the one already there.
namespace Carbon.Core.Pooling
{
    public readonly struct PoolInitializer<TPool>
    {
        private readonly int mCapacity;
        private readonly int mGrowth;

        public PoolInitializer(int capacity, int growth)
        {
            mCapacity = capacity;
            mGrowth = growth;
        }

        public void In<T>(ref StackPool<T> pool, PoolManager poolManager)
        {
            if (poolManager.TryGetPool(out pool))
            {
                return;
            }

            pool = new StackPool<T>(mCapacity, mGrowth);
            poolManager.AddPool(pool);
        }
    }
}
