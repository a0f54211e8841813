using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Contains static helper methods for working with commander ownership. The owner is kept in
    /// the entity's CommanderOwnership component (see ActionHelper.TryExecuteAction); an entity
    /// without one is owned by no commander.
    /// </summary>
    public static class CommanderOwnershipHelper<TEntity> where TEntity : EntityType
    {
        #region Lookup Methods

        /// <summary>
        /// Determines if the commander has won when a victory trigger is activated in the simulation.  It will check if the winning commander is
        /// the entity that owns the specified victory trigger.
        /// </summary>
        /// <param name="victoryEntity">The entity that holds the victory trigger.</param>
        /// <param name="commanderEntity">The commander entity to check with.</param>
        /// <returns>True if the commander is victorious; false otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean IsCommanderVictorious(Entity<TEntity> victoryEntity, Entity<TEntity> commanderEntity)
        {
            // Only the owner of the trigger wins; a commander that merely sees the trigger does
            // not.
            return GetCommanderEntityForEntity(victoryEntity) == commanderEntity;
        }
        
        /// <summary>
        /// Gets the commander entity for the specified entity that is owned by a Commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Entity<TEntity> GetCommanderEntityForEntity(Entity<TEntity> entity)
        {
            // An entity no commander owns gives None.
            return entity.TryGetComponent(out CommanderOwnership<TEntity> ownership) ? ownership.CommanderEntity : Entity<TEntity>.None;
        }
        
        /// <summary>
        /// Determines if the specified entity is owned by the specified commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean EntityIsOwnedByCommander(Entity<TEntity> entity, Entity<TEntity> commander)
        {
            // The component check comes first, so an entity no commander owns is owned by none.
            return entity.TryGetComponent(out CommanderOwnership<TEntity> ownership) && ownership.CommanderEntity == commander;
        }
        
        #endregion // Lookup Methods
        
        #region Ownership Methods
        
        /// <summary>
        /// Assigns ownership of <paramref name="entity"/> to a commander, and raises the appropriate ownership event for this action.
        /// </summary>
        /// <param name="entity">The entity whose ownership to transfer.</param>
        /// <param name="commander">The new commander entity to own the entity.</param>
        /// <param name="eventBroadcaster">The event broadcaster of the sim to raise the ownership event on.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AssignCommanderOwnershipComponent(Entity<TEntity> entity, Entity<TEntity> commander, IEventBroadcaster eventBroadcaster)
        {
            // The new component must be in place before ChangeCommanderOwnership, which reads the
            // entity's commander data; it starts without an owner, so the change goes from none.
            CommanderOwnership<TEntity> ownershipComponent = CommanderOwnership<TEntity>.Reserve(Entity<TEntity>.None);
            entity.AddComponent(ownershipComponent);

            // This raises the ownership change from no commander to the new one.
            ChangeCommanderOwnership(entity, commander, eventBroadcaster);
        }
        
        /// <summary>
        /// Removes ownership from an entity for the specified commander, and raises the appropriate
        /// ownership event for this action.  This action is for the entity losing entirely its ownership relationship
        /// with a commander (i.e. address was rejoined to the server).
        /// </summary>
        /// <param name="entity">The entity whose ownership is to be removed.</param>
        /// <param name="oldCommander">The old commander of this entity.</param>
        /// <param name="eventBroadcaster">The event broadcaster of the sim to raise the ownership event on.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveCommanderOwnershipComponent(Entity<TEntity> entity, Entity<TEntity> oldCommander, IEventBroadcaster eventBroadcaster)
        {
            // The component is cleared before the event is raised, so listeners already see the
            // entity without an owner.
            entity.RemoveComponent<CommanderOwnership<TEntity>>();
            
            // The loss is raised as a change from the old commander to none.
            eventBroadcaster.Post(CommanderOwnershipChangedEvent<TEntity>.GetEvent(entity, Entity<TEntity>.None, oldCommander));
        }

        /// <summary>
        /// Changes the commander that the entity is owned by and raises the appropriate ownership event for this action.
        /// </summary>
        /// <param name="entity">The entity whose ownership to transfer.</param>
        /// <param name="newCommander">The new commander entity to own the entity.</param>
        /// <param name="eventBroadcaster">The event broadcaster of the sim to raise the ownership event on.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ChangeCommanderOwnership(Entity<TEntity> entity, Entity<TEntity> newCommander, IEventBroadcaster eventBroadcaster)
        {
            // An entity no commander owned has None as its old commander.
            Entity<TEntity> oldCommander = GetCommanderEntityForEntity(entity);
            
            // The old commander must be captured before this call, because it rewrites the
            // entity's commander; an entity without the component gets one.
            if (!entity.TryGetComponent(out CommanderOwnership<TEntity> ownership))
            {
                ownership = entity.AddComponent(CommanderOwnership<TEntity>.Reserve(newCommander));
            }
            ownership.CommanderEntity = newCommander;

            // Listeners see the switch with both the old and the new commander.
            eventBroadcaster.Post(CommanderOwnershipChangedEvent<TEntity>.GetEvent(entity,
                                                                                  newCommander,
                                                                                  oldCommander));
        }

        #endregion // Ownership Methods
    }
}
