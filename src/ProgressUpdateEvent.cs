/*
 * Reports the current percentage of progress of kind TProgress for a simulation entity; GetEvent
 * and Clone fill both fields on a pooled or new instance.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class ProgressUpdateEvent<TProgress> : ExternalEvent<ProgressUpdateEvent<TProgress>>
    {
        public Entity<Sim> Entity;
        public Real CurrentPercentage;

        /// <summary>
        /// The percentage is stored as given, with no clamping or range check.
        /// </summary>
        public static ProgressUpdateEvent<TProgress> GetEvent(Entity<Sim> entity, Real percentage)
        {
            ProgressUpdateEvent<TProgress> instance =
                ExternalEvent<ProgressUpdateEvent<TProgress>>.GetPooledOrNew();

            instance.Entity = entity;
            instance.CurrentPercentage = percentage;

            return instance;
        }

        public override ProgressUpdateEvent<TProgress> Clone()
        {
            ProgressUpdateEvent<TProgress> instance =
                ExternalEvent<ProgressUpdateEvent<TProgress>>.GetPooledOrNew();

            instance.Entity = Entity;
            instance.CurrentPercentage = CurrentPercentage;

            return instance;
        }

        /// <summary>
        /// Clears the entity reference; both fields are assigned again whenever GetEvent or Clone
        /// reuses the instance.
        /// </summary>
        protected override void OnEventReleased()
        {
            Entity = null;
        }
    }
}
