using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Commander;

namespace Carbon.Simulation
{
    /// <summary>
    /// Contains static helper methods for working with commander ownership.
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
            // Ownership state is not checked here, unlike EntityIsOwnedByCommander, so the result
            // stands even for an entity not in the Owned state.
            return entity.Commander.GetCommanderEntity(entity);
        }
        
        /// <summary>
        /// Determines if the specified entity is owned by the specified commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean EntityIsOwnedByCommander(Entity<TEntity> entity, Entity<TEntity> commander)
        {
            // The state check comes first, so the commander lookup runs only for entities in the
            // Owned state.
            return entity.CommanderOwnershipState == CommanderOwnershipState.Owned && entity.Commander.GetCommanderEntity(entity) == commander;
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
            // entity's commander data.
            EntityOwnershipComponent ownershipComponent = new EntityOwnershipComponent(commander);
            entity.EntityOwnership = ownershipComponent;

            // This raises CommanderChanged and then OwnershipGained, in that order.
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
            entity.EntityOwnership = null;
            
            // Only OwnershipLost is raised here; no CommanderChangedEvent goes out when ownership
            // is removed.
            Middleware<TEntity>.Core.EntityOwnershipChangedEvent.GetEvent(entity, oldCommander, EntityOwnershipChangeType.OwnershipLost).Raise(eventBroadcaster);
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
            // An empty commander list maps to Invalid, which the range check below turns into a
            // null old commander.
            Int32 oldCommanderPrivatePlayerID = (entity.Commander.Items.Count == 0) ? Middleware<TEntity>.Core.PrivatePlayerID.Invalid : entity.Commander.GetCommanderEntity(entity).CommanderPrivatePlayerData.PrivatePlayerID;
            // The old owner's player ID doubles as an index into Items; an ID out of range gives
            // null.
            Entity<TEntity> oldCommander = entity.Commander.Items.IsIndexInRange(oldCommanderPrivatePlayerID)
                                               ? entity.Commander.Items[oldCommanderPrivatePlayerID]
                                               : null;
            
            // The old commander must be captured before this call, because it rewrites the
            // entity's commander.
            entity.Commander.ChangeCommander(entity, newCommander.CommanderPrivatePlayerData.PrivatePlayerID);

            // CommanderChanged is raised before OwnershipGained, so listeners see the switch
            // before the gain.
            eventBroadcaster.Raise(CommanderChangedEvent<TEntity>.GetEvent(entity, oldCommander, newCommander));

            eventBroadcaster.Raise(Middleware<TEntity>.Core.EntityOwnershipChangedEvent.GetEvent(entity,
                                                                                                  newCommander,
                                                                                                  EntityOwnershipChangeType.OwnershipGained));
        }

        #endregion // Ownership Methods
    }
}
