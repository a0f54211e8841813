// Stands in for the absent engine: an entity's components seen as one container (the entity's own Get/Has/Add/Remove).
namespace Carbon.Core.Entities
{
    public readonly struct EntityComponents<TEntity> where TEntity : EntityType
    {
        private readonly Entity<TEntity> mEntity;

        internal EntityComponents(Entity<TEntity> entity)
        {
            mEntity = entity;
        }

        public TComponent Get<TComponent>() where TComponent : class => mEntity.GetComponent<TComponent>();
        public TComponent GetComponent<TComponent>() where TComponent : class => mEntity.GetComponent<TComponent>();
        public bool TryGetComponent<TComponent>(out TComponent component) where TComponent : class => mEntity.TryGetComponent(out component);
        public bool Has<TComponent>() where TComponent : class => mEntity.Has<TComponent>();
        public bool HasComponent<TComponent>() where TComponent : class => mEntity.Has<TComponent>();
        public bool Contains<TComponent>() where TComponent : class => mEntity.Has<TComponent>();
        public TComponent Add<TComponent>(TComponent component) where TComponent : class => mEntity.AddComponent(component);
        public TComponent Set<TComponent>(TComponent component) where TComponent : class => mEntity.AddComponent(component);
        public TComponent SetComponent<TComponent>(TComponent component) where TComponent : class => mEntity.AddComponent(component);
        public TComponent RegisterComponent<TComponent>(TComponent component) where TComponent : class => mEntity.AddComponent(component);
        public bool Remove<TComponent>() where TComponent : class => mEntity.Remove<TComponent>();
        public bool RemoveComponentIfExist<TComponent>() where TComponent : class => mEntity.Remove<TComponent>();
    }
}
