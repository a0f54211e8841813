using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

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

        /// <summary>
        /// The new commander owns the entity from now on (an entity no commander owned gets its
        /// ownership component), and the change is posted with the old commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ChangeCommanderOwnership(Entity<TEntity> entity, Entity<TEntity> newCommander, IEventBroadcaster eventBroadcaster)
        {
            Entity<TEntity> oldCommander = GetCommanderEntityForEntity(entity);
            if (entity.TryGetComponent(out CommanderOwnership<TEntity> ownership))
            {
                ownership.CommanderEntity = newCommander;
            }
            else
            {
                entity.AddComponent(CommanderOwnership<TEntity>.Reserve(newCommander));
            }

            eventBroadcaster.Post(CommanderOwnershipChangedEvent<TEntity>.GetEvent(entity, newCommander, oldCommander));
        }
    }
}
