/*
 * Carries one hit payload in a pooled synchronous event. GetEvent reuses a pooled instance, or
 * builds one when the pool has none. Releasing the event resets the payload before the base
 * release.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public class AbilityHitEvent : SynchronousEvent<AbilityHitEvent>
    {
        public HitEvent.EventPayload Payload;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityHitEvent GetEvent(HitEvent.EventPayload payload)
        {
            AbilityHitEvent ev;
            if (!GetEventFromPool(out ev))
            {
                ev = new AbilityHitEvent();
            }
            ev.Payload = payload;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The payload is reset before the base release, so a reused event never carries the
            // previous hit.
            Payload = new HitEvent.EventPayload();
            base.OnEventReleased();
        }
    }
}
