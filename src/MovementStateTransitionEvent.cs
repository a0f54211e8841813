/*
 * A pooled synchronous event that carries the entity whose movement state changed. GetEvent
 * reserves an instance from the event pool and sets its entity. OnEventReleased resets that entity
 * to Entity<Sim>.Null, so a reused instance never carries a stale reference.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.VectorPrimitives;
using Carbon.Core.Utils;

namespace Carbon.Simulation
{
    public sealed class MovementStateTransitionEvent
        : SynchronousEvent<MovementStateTransitionEvent>
    {
        Entity<Sim> entity;

        public Entity<Sim> Entity {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return entity; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { entity = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MovementStateTransitionEvent GetEvent(Entity<Sim> entity)
        {
            var reserved = Reserve();

            reserved.Entity = entity;

            return reserved;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            entity = Entity<Sim>.Null;
        }
    }
}
