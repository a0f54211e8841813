/*
 * Signals that progress of kind TProgress started for a simulation entity, as a pooled external
 * event whose only state is that entity.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public sealed class ProgressStartedEvent<TProgress> : ExternalEvent<ProgressStartedEvent<TProgress>>
    {
        public Entity<Sim> Entity;

        /// <summary>
        /// Each distinct TProgress gives a distinct generic type, so GetPooledOrNew here draws on
        /// ExternalEvent of this exact closed type.
        /// </summary>
        public static ProgressStartedEvent<TProgress> GetEvent(Entity<Sim> entity)
        {
            ProgressStartedEvent<TProgress> instance =
                ExternalEvent<ProgressStartedEvent<TProgress>>.GetPooledOrNew();
            instance.Entity = entity;
            return instance;
        }

        public override ProgressStartedEvent<TProgress> Clone()
        {
            ProgressStartedEvent<TProgress> instance =
                ExternalEvent<ProgressStartedEvent<TProgress>>.GetPooledOrNew();
            instance.Entity = Entity;
            return instance;
        }

        protected override void OnEventReleased()
        {
            Entity = null;
        }
    }
}
