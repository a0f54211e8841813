/*
 * Asks that an occupant load itself into a host, carrying the occupant, the host and the
 * occupant's attributes. GetEvent sets all three, and OnEventReleased resets them.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class SelfLoadRequestEvent : SynchronousEvent<SelfLoadRequestEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SelfLoadRequestEvent GetEvent(Entity<Sim> occupant, Entity<Sim> host, IOccupantAttributes occupantAttributes)
        {
            var evt = NewEvent();
            evt.Occupant = occupant;
            evt.Host = host;
            evt.OccupantAttributes = occupantAttributes;
            return evt;
        }

        public Entity<Sim> Occupant { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> Host { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IOccupantAttributes OccupantAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Occupant = default(Entity<Sim>);
            Host = default(Entity<Sim>);
            OccupantAttributes = null;
        }
    }
}
