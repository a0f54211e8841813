// Stands in for the absent engine: a component type's registration with one entity system.
namespace Carbon.Core.Entities
{
    public readonly struct ComponentID<TEntity, TComponent> where TEntity : EntityType
    {
        public readonly int Index;
        public readonly bool IsRegistered;

        public ComponentID(EntitySystem<TEntity> entitySystem)
        {
            Index = entitySystem.RegisterComponentType(typeof(TComponent));
            IsRegistered = true;
        }
    }
}
