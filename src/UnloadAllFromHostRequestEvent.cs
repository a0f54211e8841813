/*
 * Asks that every occupant be unloaded from the given host entity. GetEvent sets the host, and
 * OnEventReleased resets it to its default.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class UnloadAllFromHostRequestEvent : SynchronousEvent<UnloadAllFromHostRequestEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UnloadAllFromHostRequestEvent GetEvent(Entity<Sim> host)
        {
            var evt = NewEvent();
            evt.Host = host;
            return evt;
        }

        public Entity<Sim> Host { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Reset so a released event no longer refers to the host entity.
            Host = default(Entity<Sim>);
        }
    }
}
