/*
 * Pooled synchronous event asking a constructor entity to start its next queued construction. It
 * also carries a callback that takes a uint construction ID. GetEvent fills a reserved instance,
 * and release clears both values.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Order <paramref name="Constructor"/> to build the next queued building. 
    ///
    /// This is a synchronous event meaning it is blocking.
    /// </summary>
    public sealed class StartNextQueuedConstructionRequestEvent : SynchronousEvent<StartNextQueuedConstructionRequestEvent>
    {
        //--------------------------------------PROPERTIES--------------------------------------

        public Entity<Sim> Constructor { get; private set; }
        /// <summary>
        /// The event only stores this delegate; it does not call it.
        /// </summary>
        public Action<uint> OverrideConstructionID { get; private set; }

        //--------------------------------------CONSTRUCTORS--------------------------------------

        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public StartNextQueuedConstructionRequestEvent() { }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        public static StartNextQueuedConstructionRequestEvent GetEvent(Entity<Sim> constructor, Action<uint> overrideConstructionID)
        {
            var instance = Reserve();
            instance.Constructor = constructor;
            instance.OverrideConstructionID = overrideConstructionID;
            return instance;
        }

        protected override void OnEventReleased()
        {
            Constructor = Entity<Sim>.None;
            // Dropping the delegate on release stops a pooled instance from keeping the delegate
            // and its target reachable.
            OverrideConstructionID = null;
        }
    }
}
