using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    // The instantiation or destruction strategy for a value. This can be overridden by user-defined definitions.
    public delegate void EntityInitializer<TEntity>(Entity<TEntity> entity, EntityBlueprintElement behaviourAttributes, EntityBlueprint entityBlueprint) where TEntity : EntityType;
}
