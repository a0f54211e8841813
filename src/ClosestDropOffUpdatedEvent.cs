/*
 * Reports that a resource node's closest drop-off changed, naming the node, the old drop-off and
 * the new one. GetEvent fills a pooled instance, and Clone fetches a second pooled instance with
 * the same three entities before handing it to CloneTo. Releasing the event sets all three
 * entities to Invalid. Team is worked out on each read from the new drop-off's commander
 * ownership, so it is never stored.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class ClosestDropOffUpdatedEvent : ExternalEvent<ClosestDropOffUpdatedEvent>
    {
        /// <summary>
        /// The team of the drop-off's commander.
        /// </summary>
        public Entity<Sim> Team => DropOff.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity.Parent : Entity<Sim>.None;

        public Entity<Sim> ResourceNode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public Entity<Sim> PreviousDropOff
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public Entity<Sim> DropOff
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ClosestDropOffUpdatedEvent()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ClosestDropOffUpdatedEvent Clone()
        {
            // The copy is filled through GetEvent with this event's three entities, and CloneTo
            // then completes it.
            return this.CloneTo(GetEvent(ResourceNode, PreviousDropOff, DropOff));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ClosestDropOffUpdatedEvent GetEvent(Entity<Sim> resourceNode, Entity<Sim> previousDropOff, Entity<Sim> dropOff)
        {
            ClosestDropOffUpdatedEvent newEvent;
            // GetEvent returns null when the pool has no event to give, and no fresh instance is
            // built.
            if (!GetEventFromPool(out newEvent))
            {
                return null;
            }
            newEvent.ResourceNode = resourceNode;
            newEvent.PreviousDropOff = previousDropOff;
            newEvent.DropOff = dropOff;
            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Invalid is used here rather than a default value, so a released event reads as
            // pointing at no entity.
            ResourceNode = Entity<Sim>.Invalid;
            PreviousDropOff = Entity<Sim>.Invalid;
            DropOff = Entity<Sim>.Invalid;
            base.OnEventReleased();
        }
    }
}
