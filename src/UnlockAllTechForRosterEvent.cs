using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Serialization;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Event raised to a commander entity to automatically unlock all the roster bridges.
    /// </summary>
    public sealed class UnlockAllTechForRosterEvent : SynchronousEvent<UnlockAllTechForRosterEvent>
    {
        private Entity<Sim> entity;

        /// <summary>
        ///   Entity referencing the commander entity.
        /// </summary>
        public Entity<Sim> Entity
        {
            get { return entity; }
            private set { entity = value; }
        }

        /// <summary>
        /// Get a pooled event for unlocking all tech for roster.
        /// </summary>
        /// <param name="entity">Commander entity.</param>
        /// <returns>An pooled unlock all tech for roster event.</returns>
        public static UnlockAllTechForRosterEvent GetEvent(Entity<Sim> entity)
        {
            // The instance comes from the pool, so every field must be set here; a recycled
            // instance still carries whatever release left behind.
            UnlockAllTechForRosterEvent result = GetPooledInstance();
            result.Entity = entity;
            return result;
        }

        /// <inheritdoc />
        protected sealed override void OnEventReleased()
        {
            // Clearing the entity on release keeps a pooled instance from holding a commander
            // between uses.
            Entity = default;
            base.OnEventReleased();
        }
    }
}
