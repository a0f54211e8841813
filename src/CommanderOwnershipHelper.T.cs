using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Commander ownership lookups of this version, which keeps the owner in the entity's
    /// CommanderOwnership component (see ActionHelper.TryExecuteAction). CommanderOwnershipHelper.cs
    /// is the other version's helper and stays out of the build.
    /// </summary>
    public static class CommanderOwnershipHelper<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// The commander that owns the entity, or None for an entity no commander owns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetCommanderEntityForEntity(Entity<TEntity> entity)
        {
            return entity.TryGetComponent(out CommanderOwnership<TEntity> ownership) ? ownership.CommanderEntity : Entity<TEntity>.None;
        }

        /// <summary>
        /// Whether the commander owns the entity; an entity no commander owns is owned by none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityIsOwnedByCommander(Entity<TEntity> entity, Entity<TEntity> commander)
        {
            return entity.TryGetComponent(out CommanderOwnership<TEntity> ownership) && ownership.CommanderEntity == commander;
        }
    }
}
