/*
 * A pooled event announcing that an entity now stands at a new position. GetEvent reserves from
 * sInstances and sets the entity and the position. Clone makes another pooled event with the same
 * pair, and OnEventReleased hands the instance back for reuse. HostProcessor publishes this event
 * after a self load moves an occupant onto its host.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class PositionChangedEvent : ExternalEvent<PositionChangedEvent>
    {
        private Entity<Sim> mEntity;
        private Vector3 mNewPosition;

        public Entity<Sim> Entity
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mEntity; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mEntity = value; }
        }
        public Vector3 NewPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mNewPosition; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mNewPosition = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PositionChangedEvent Clone()
        {
            PositionChangedEvent positionChangedEvent = GetEvent(Entity, NewPosition);

            return positionChangedEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PositionChangedEvent GetEvent(Entity<Sim> entity, Vector3 position)
        {
            var anEvent = sInstances.Reserve();

            anEvent.Entity = entity;
            // These are the only assignments, since both setters are private.
            anEvent.NewPosition = position;

            return anEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // After release, the same object may be handed out by a later GetEvent with other
            // values.
            sInstances.Release(this);
        }
    }
}
