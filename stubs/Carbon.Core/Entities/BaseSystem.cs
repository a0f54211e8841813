// Stands in for the absent engine: the per-kind capacity that pooled per-entity buffers are made with.
namespace Carbon.Core.Entities
{
    public static class BaseSystem<TEntity> where TEntity : EntityType
    {
        public static readonly int MaxEntityPoolCapacity = 256;
    }
}
