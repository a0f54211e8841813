/*
 * Carries an entity and a modification operation for its CollisionComponent as a synchronous
 * event.
 */
namespace Carbon.Simulation
{
    /// <summary>
    ///     Event for dynamically removing and adding entity's CollisionComponent outside of the processor.
    /// </summary>
    public sealed class ModifyEntityCollisionEvent : Carbon.Core.Events.SynchronousEvent<ModifyEntityCollisionEvent>
    {
        private Carbon.Core.Entities.Entity<Sim> mModifiedEntity;
        private Carbon.Core.ModificationOperation mOperation;

        public Carbon.Core.Entities.Entity<Sim> ModifiedEntity
        {
            get => this.mModifiedEntity;
            private set => this.mModifiedEntity = value;
        }

        public Carbon.Core.ModificationOperation Operation
        {
            get => this.mOperation;
            private set => this.mOperation = value;
        }

        /// <summary>
        /// Takes an instance from the base class's parameterless GetEvent and overwrites both
        /// fields before handing it out.
        /// </summary>
        public static ModifyEntityCollisionEvent GetEvent(Carbon.Core.Entities.Entity<Sim> entity, Carbon.Core.ModificationOperation operation)
        {
            var @event = GetEvent();

            @event.ModifiedEntity = entity;
            @event.Operation = operation;

            return @event;
        }

        /// <summary>
        /// Only the entity reference is cleared on release; Operation keeps its last value until
        /// GetEvent sets it again.
        /// </summary>
        protected override void OnEventReleased()
        {
            this.ModifiedEntity = null;
        }
    }
}
