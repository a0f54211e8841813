// Stands in for the absent engine: the service that sizes the simulation's object pools and
// registers pooled types with a pool manager.
using System;
using Carbon.Core.Pooling;

namespace Carbon.Attributes
{
    public class PoolConfigProvider
    {
        private const int kDefaultCapacity = 16;

        private PoolManager mJumpStatePools;

        public PoolConfiguration PoolConfig { get; } = new PoolConfiguration(PoolScopeOptions.PerThread, kDefaultCapacity);

        public PoolManager JumpStatePools => mJumpStatePools ??= new PoolManager(PoolConfig);

        public PoolConfiguration GetConfigFromCurrentState() => PoolConfig;

        // A type with one instance per user (a cooldown state, say).
        public static void AddComponentPoolIfNeeded(PoolManager pools, Type type) => Register(pools, type);

        // A type whose instance is a shared singleton still gets its entry, so lookups by type succeed.
        public static void AddStaticPoolIfNeeded(PoolManager pools, Type type) => Register(pools, type);

        // PoolManager.Register<T> adds a pool only for a type it does not hold yet.
        private static void Register(PoolManager pools, Type type)
        {
            if (pools == null)
            {
                throw new ArgumentNullException(nameof(pools));
            }

            typeof(PoolManager).GetMethod(nameof(PoolManager.Register)).MakeGenericMethod(type).Invoke(pools, null);
        }
    }
}
