// Stands in for the absent engine: an entity's key, by which entities are stored and compared; a key
// reads its entity's components as the entity does.
namespace Carbon.Core.Entities
{
    public static class EntityKey
    {
        public static Entity<TEntity> FromEntity<TEntity>(Entity<TEntity> entity) where TEntity : EntityType => entity;
    }
}
