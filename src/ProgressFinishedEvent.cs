/*
 * Signals that progress of kind TProgress finished for a simulation entity; TProgress is unused in
 * the body and only makes each kind its own closed event type.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class ProgressFinishedEvent<TProgress> : ExternalEvent<ProgressFinishedEvent<TProgress>>
    {
        public Entity<Sim> Entity;

        public static ProgressFinishedEvent<TProgress> GetEvent(Entity<Sim> entity)
        {
            ProgressFinishedEvent<TProgress> instance =
                ExternalEvent<ProgressFinishedEvent<TProgress>>.GetPooledOrNew();
            instance.Entity = entity;
            return instance;
        }

        public override ProgressFinishedEvent<TProgress> Clone()
        {
            ProgressFinishedEvent<TProgress> instance =
                ExternalEvent<ProgressFinishedEvent<TProgress>>.GetPooledOrNew();
            instance.Entity = Entity;
            return instance;
        }

        /// <summary>
        /// Drops the entity reference on release; GetEvent sets it again whenever a pooled instance
        /// is reused.
        /// </summary>
        protected override void OnEventReleased()
        {
            Entity = null;
        }
    }
}
