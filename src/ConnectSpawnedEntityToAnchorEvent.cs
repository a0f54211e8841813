/*
 * Pooled synchronous event that carries one spawned entity. GetEvent takes an instance from the
 * pool and sets the entity, and OnEventReleased clears it back to None so a reused instance starts
 * empty.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ConnectSpawnedEntityToAnchorEvent : SynchronousEvent<ConnectSpawnedEntityToAnchorEvent>
    {
        //--------------------------------------PROPERTIES--------------------------------------

        public Entity<Sim> Spawned { get; private set; }

        //--------------------------------------CONSTRUCTORS------------------------------------

        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public ConnectSpawnedEntityToAnchorEvent() { }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        public static ConnectSpawnedEntityToAnchorEvent GetEvent(Entity<Sim> spawned)
        {
            // Reserve comes from the pooled event base, so callers go through GetEvent rather than
            // the obsolete parameterless constructor.
            var instance = Reserve();
            instance.Spawned = spawned;
            return instance;
        }

        protected override void OnEventReleased()
        {
            Spawned = Entity<Sim>.None;
        }
    }
}
