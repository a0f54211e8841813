/*
 * Pooled external event naming one commander entity. The static constructor registers the class's
 * typed pool. GetEvent and Clone each draw an instance from EventPool and set Commander, from the
 * argument or from the source event, and OnEventReleased resets Commander to default before the
 * instance is reused.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public sealed class HideTalkingHeadEvent : ExternalEvent<HideTalkingHeadEvent> {
        public Entity<Sim> Commander { get; private set; }

        [MethodImpl(AggressiveInlining)]
        static HideTalkingHeadEvent() {
            RegisterPoolablePool(new TypedPoolable<HideTalkingHeadEvent>());
        }

        [MethodImpl(AggressiveInlining)]
        public static HideTalkingHeadEvent GetEvent(Entity<Sim> commander) {
            var ev = EventPool.GetTypedPoolable<HideTalkingHeadEvent>();
            ev.Commander = commander;
            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        public override HideTalkingHeadEvent Clone() {
            var ev = EventPool.GetTypedPoolable<HideTalkingHeadEvent>();

            ev.Commander = Commander;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        protected override void OnEventReleased() {
            Commander = default;
        }
    }
}
