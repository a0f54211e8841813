// Stands in for the absent engine: how instances of a type are pooled.
namespace Carbon.Core.Pooling
{
    public enum PoolScopeOptions
    {
        PerThread,
    }

    public class PoolConfiguration
    {
        public PoolConfiguration(PoolScopeOptions scope, int capacity)
        {
            Scope = scope;
            Capacity = capacity;
        }

        public PoolScopeOptions Scope { get; }

        public int Capacity { get; }
    }
}
