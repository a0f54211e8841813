/*
 * Reports that a host with occupants was destroyed, carrying the host entity and its occupant
 * list. GetEvent writes the caller's occupants into the event's own collection and keeps no
 * reference to the caller's list. OnEventReleased clears that collection and the host.
 */
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class HostWithOccupantsDestroyedEvent : SynchronousEvent<HostWithOccupantsDestroyedEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HostWithOccupantsDestroyedEvent GetEvent(Entity<Sim> hostEntity, Collection<Entity<Sim>> occupants)
        {
            var evt = NewEvent();
            evt.HostEntity = hostEntity;
            // CopyTo fills this event's collection. Clearing it on release never touches the
            // collection the caller passed in.
            occupants.CopyTo(evt.Occupants);
            return evt;
        }

        /// <summary>
        /// Created once per event object and only cleared, never replaced, so it is always
        /// non-null.
        /// </summary>
        public readonly Collection<Entity<Sim>> Occupants = new Collection<Entity<Sim>>(HostComponentBase<Sim, HostComponent>.kExpectedOccupantsPerHost);

        public Entity<Sim> HostEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            HostEntity = default(Entity<Sim>);
            Occupants.Clear();
        }
    }
}
