using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Creates, initialises, advances and destroys entities of one entity type.
    /// </summary>
    public interface IEntityMaker<TEntity, TCreationPayload>
        where TEntity : EntityType
        where TCreationPayload : struct, IParentProvider<TEntity>
    {
        /// <summary> Spawns a new, uninitialized entity </summary>
        Entity<TEntity> MakeEntity(string entityLabel);

        /// <summary> Spawns a new entity and initializes it to a given configuration </summary>
        Entity<TEntity> MakeAndInitializeEntity(EntityMakerPayload<TCreationPayload> entityDescriptor);

        /// <summary> Initializes a previously spawned entity to a given configuration </summary>
        void InitializeEntity(Entity<TEntity> entity, EntityMakerPayload<TCreationPayload> entityDescriptor);

        /// <summary>
        /// Moves an entity to a new lifetime stage, such as from Construction to Completed.
        /// </summary>
        void UpdateEntityLifetimeStage(Entity<TEntity> evolvingEntity, EntityLifetimeStage stage);
        void DespawnEntity(Entity<TEntity> entityToDestroy);
    }
}
