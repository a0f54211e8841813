/*
 * Carries a request about one simulation entity through the pooled external event system. The
 * static constructor registers a typed pool for the class. GetEvent draws an instance from
 * EventPool and sets its target, and Clone draws a second instance with the same target.
 * OnEventReleased resets the target to default when an instance goes back.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public sealed class ClearModelMaterialOverrideEvent : ExternalEvent<ClearModelMaterialOverrideEvent> {
        public Entity<Sim> TargetEntity { get; private set; }

        [MethodImpl(AggressiveInlining)]
        static ClearModelMaterialOverrideEvent() {
            RegisterPoolablePool(new TypedPoolable<ClearModelMaterialOverrideEvent>());
        }

        [MethodImpl(AggressiveInlining)]
        public override ClearModelMaterialOverrideEvent Clone() {
            var ev = EventPool.GetTypedPoolable<ClearModelMaterialOverrideEvent>();

            ev.TargetEntity = TargetEntity;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        public static ClearModelMaterialOverrideEvent GetEvent(Entity<Sim> targetEntity) {
            var ev = EventPool.GetTypedPoolable<ClearModelMaterialOverrideEvent>();

            ev.TargetEntity = targetEntity;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        protected override void OnEventReleased() {
            TargetEntity = default;
        }
    }
}
