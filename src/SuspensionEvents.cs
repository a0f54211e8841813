/*
 * Two pooled events around suspension. ModifyEntitySuspensionStateEvent is the synchronous
 * request: SuspensionHelper builds it from an Entity<Sim> and SuspendedProcessor acts on it.
 * EntitySuspensionStateChangedEvent is the external notice that the processor posts after
 * SuspendedFlag has changed. Each is filled only through its GetEvent and is reset on release to
 * an Invalid entity and the default change value.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Generic over the entity type, though SuspendedProcessor posts it for Sim.
    /// </summary>
    public class EntitySuspensionStateChangedEvent<TEntity> : ExternalEvent<EntitySuspensionStateChangedEvent<TEntity>>
        where TEntity : EntityType
    {
        #region private members
        private Entity<TEntity> acp;
        private SuspensionStateChange acq;
        #endregion
        #region public properties
        public Entity<TEntity> SuspensionEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acp; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acp = value;
        }
        public SuspensionStateChange NewSuspensionState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acq; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acq = value;
        }
        #endregion
        #region public override methods
        /// <summary>
        /// Copies both values into a fresh pooled instance, so the clone can be released
        /// independently of the original.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EntitySuspensionStateChangedEvent<TEntity> Clone()
        {
            var clone = GetFromPool<EntitySuspensionStateChangedEvent<TEntity>>();

            clone.SuspensionEntity = SuspensionEntity;
            clone.NewSuspensionState = NewSuspensionState;

            return clone;
        }
        #endregion
        #region public static methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntitySuspensionStateChangedEvent<TEntity> GetEvent(Entity<TEntity> suspensionEntity, SuspensionStateChange newSuspensionState)
        {
            var newEvent = GetFromPool<EntitySuspensionStateChangedEvent<TEntity>>();

            newEvent.SuspensionEntity = suspensionEntity;
            newEvent.NewSuspensionState = newSuspensionState;

            return newEvent;
        }
        #endregion
        #region protected methods
        /// <summary>
        /// After release, SuspensionEntity reads as Invalid until GetEvent or Clone fills the
        /// instance again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            SuspensionEntity = Entity<TEntity>.Invalid;
            NewSuspensionState = default(SuspensionStateChange);
        }
        #endregion
    } // End of EntitySuspensionStateChangedEvent class

    /// <summary>
    /// Only Sim entities can be named, and unlike the notice event this one has no Clone.
    /// </summary>
    public class ModifyEntitySuspensionStateEvent : SynchronousEvent<ModifyEntitySuspensionStateEvent>
    {
        #region private members
        private Entity<Sim> acr;
        private SuspensionStateChange acs;
        #endregion
        #region public properties
        public Entity<Sim> SuspensionEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acr; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acr = value;
        }
        public SuspensionStateChange NewSuspensionState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acs; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acs = value;
        }
        #endregion
        #region public static methods
        /// <summary>
        /// The requested change is stored as given; SuspendedProcessor decides whether it alters
        /// anything.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyEntitySuspensionStateEvent GetEvent(Entity<Sim> suspensionEntity, SuspensionStateChange newSuspensionState)
        {
            var newEvent = GetFromPool<ModifyEntitySuspensionStateEvent>();

            newEvent.SuspensionEntity = suspensionEntity;
            newEvent.NewSuspensionState = newSuspensionState;

            return newEvent;
        }
        #endregion
        #region protected methods
        /// <summary>
        /// Matches the reset of the notice event, so a reused request carries no old entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            SuspensionEntity = Entity<Sim>.Invalid;
            NewSuspensionState = default(SuspensionStateChange);
        }
        #endregion
    } // End of ModifyEntitySuspensionStateEvent class
}
