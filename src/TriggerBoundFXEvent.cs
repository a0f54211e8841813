/*
 * A pooled external event that carries an entity and the BoundFXAttribute to spawn on it. It
 * mirrors StopBoundFXEvent and follows the same GetEvent, Clone and release cycle.
 */
#region

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    public sealed class TriggerBoundFXEvent : ExternalEvent<TriggerBoundFXEvent>
    {
        static TriggerBoundFXEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> Entity { get; private set; }

        public BoundFXAttribute BoundFXToSpawn { get; private set; }

        public override TriggerBoundFXEvent Clone()
        {
            return GetEvent(Entity, BoundFXToSpawn);
        }

        public static TriggerBoundFXEvent GetEvent(Entity<Sim> entity, BoundFXAttribute boundFXToSpawn)
        {
            if (!CheckCanUseCachedEvent())
                return new TriggerBoundFXEvent { Entity = entity, BoundFXToSpawn = boundFXToSpawn };

            TriggerBoundFXEvent evt = RequestNewEvent();
            evt.Entity = entity;
            evt.BoundFXToSpawn = boundFXToSpawn;

            return evt;
        }

        /// <summary>
        /// Resets both fields, so a released instance keeps no reference to the entity or effect
        /// attribute it carried.
        /// </summary>
        protected override void OnEventReleased()
        {
            Entity = default;
            BoundFXToSpawn = default;
        }
    }
}
