/*
 * Asks that an occupant be loaded into a host, giving the host, the occupant and the occupant's
 * attributes. The attributes carry the size used against the host's capacity. GetEvent sets the
 * three values in host-then-occupant argument order, and OnEventReleased resets them so a released
 * event holds no entities or attributes.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class LoadEntityRequestEvent : SynchronousEvent<LoadEntityRequestEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LoadEntityRequestEvent GetEvent(Entity<Sim> host, Entity<Sim> occupant, IOccupantAttributes occupantAttributes)
        {
            var evt = NewEvent();
            evt.Host = host;
            evt.Occupant = occupant;
            evt.OccupantAttributes = occupantAttributes;
            return evt;
        }

        public Entity<Sim> Host { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> Occupant { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IOccupantAttributes OccupantAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Host = default(Entity<Sim>);
            Occupant = default(Entity<Sim>);
            OccupantAttributes = null;
        }
    }
}
