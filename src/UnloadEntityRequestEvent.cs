/*
 * Asks that one occupant be unloaded from a host, naming both entities. Unlike the load requests,
 * it carries no occupant attributes. GetEvent sets the two values and OnEventReleased resets both.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class UnloadEntityRequestEvent : SynchronousEvent<UnloadEntityRequestEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UnloadEntityRequestEvent GetEvent(Entity<Sim> host, Entity<Sim> occupant)
        {
            var evt = NewEvent();
            evt.Host = host;
            evt.Occupant = occupant;
            return evt;
        }

        public Entity<Sim> Host { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> Occupant { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Host = default(Entity<Sim>);
            Occupant = default(Entity<Sim>);
        }
    }
}
