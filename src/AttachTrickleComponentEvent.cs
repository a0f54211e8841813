/*
 * Pairs an entity with a trickle attributes collection in a pooled synchronous event. GetEvent
 * fills a pooled instance with both values and returns it. Releasing the event sets both
 * properties back to their defaults before the base release runs.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class AttachTrickleComponentEvent : SynchronousEvent<AttachTrickleComponentEvent>
    {
        public Entity<Sim> EntityToAdd
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public TrickleAttributesCollection Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AttachTrickleComponentEvent GetEvent(Entity<Sim> entity, TrickleAttributesCollection attributes)
        {
            AttachTrickleComponentEvent newEvent;
            // When the pool has no event to give, this returns null rather than building a new
            // instance, so the caller gets nothing to send.
            if (!GetEventFromPool(out newEvent))
            {
                return null;
            }
            newEvent.EntityToAdd = entity;
            newEvent.Attributes = attributes;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Both values are cleared before the base release, so a pooled instance holds no
            // entity reference while it waits for reuse.
            EntityToAdd = default(Entity<Sim>);
            Attributes = default(TrickleAttributesCollection);
            base.OnEventReleased();
        }
    }
}
