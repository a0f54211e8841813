// Stands in for the absent engine: component access through a ComponentID, spelled with both type arguments.
namespace Carbon.Core.Entities
{
    public static class EntityComponentExtensions
    {
        public static TComponent GetComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID) where TEntity : EntityType where TComponent : class
        {
            return entity.GetComponent<TComponent>();
        }

        public static bool HasComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID) where TEntity : EntityType where TComponent : class
        {
            return entity.Has<TComponent>();
        }

        public static TComponent AddComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID, TComponent component) where TEntity : EntityType where TComponent : class
        {
            return entity.AddComponent(component);
        }

        public static bool RemoveComponent<TEntity, TComponent>(this Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID) where TEntity : EntityType where TComponent : class
        {
            return entity.Remove<TComponent>();
        }
    }

    // The same access under the other class name that callers use.
    public static class EntityExtensions
    {
        public static TComponent GetComponent<TEntity, TComponent>(Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID) where TEntity : EntityType where TComponent : class => EntityComponentExtensions.GetComponent(entity, componentID);

        public static bool HasComponent<TEntity, TComponent>(Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID) where TEntity : EntityType where TComponent : class => EntityComponentExtensions.HasComponent(entity, componentID);

        public static TComponent AddComponent<TEntity, TComponent>(Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID, TComponent component) where TEntity : EntityType where TComponent : class => EntityComponentExtensions.AddComponent(entity, componentID, component);

        public static bool RemoveComponent<TEntity, TComponent>(Entity<TEntity> entity, ComponentID<TEntity, TComponent> componentID) where TEntity : EntityType where TComponent : class => EntityComponentExtensions.RemoveComponent(entity, componentID);
    }
}
