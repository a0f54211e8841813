// Stands in for the absent engine: whether an entity handle still refers to a live entity.
namespace Carbon.Core.Entities
{
    public static class EntityLifetimeHelper
    {
        public static bool IsEntityDead<TEntity>(Entity<TEntity> entity) where TEntity : EntityType
        {
            return entity.IsEntityDead();
        }
    }
}
