/*
 * A pooled external event that carries an entity and the BoundFXAttribute to despawn from it.
 * GetEvent fills it, Clone copies it through GetEvent, and OnEventReleased clears both fields.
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
    public sealed class StopBoundFXEvent : ExternalEvent<StopBoundFXEvent>
    {
        static StopBoundFXEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> Entity { get; private set; }

        public BoundFXAttribute BoundFXToDespawn { get; private set; }

        public override StopBoundFXEvent Clone()
        {
            return GetEvent(Entity, BoundFXToDespawn);
        }

        public static StopBoundFXEvent GetEvent(Entity<Sim> entity, BoundFXAttribute boundFXToDespawn)
        {
            // Returns either a fresh instance or one from RequestNewEvent, and both paths set
            // Entity and BoundFXToDespawn.
            if (!CheckCanUseCachedEvent())
                return new StopBoundFXEvent { Entity = entity, BoundFXToDespawn = boundFXToDespawn };

            StopBoundFXEvent evt = RequestNewEvent();
            evt.Entity = entity;
            evt.BoundFXToDespawn = boundFXToDespawn;

            return evt;
        }

        protected override void OnEventReleased()
        {
            Entity = default;
            BoundFXToDespawn = default;
        }
    }
}
