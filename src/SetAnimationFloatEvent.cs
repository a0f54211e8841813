/*
 * Pooled external event that carries one float animation parameter, by name and value, for a
 * simulation entity. The static constructor registers the typed pool. GetEvent fills an instance
 * from its arguments, Clone copies the three properties into another instance from EventPool, and
 * OnEventReleased resets the target entity.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public sealed class SetAnimationFloatEvent : ExternalEvent<SetAnimationFloatEvent> {
        public Entity<Sim> TargetEntity { get; private set; }
        public string ParameterName { get; private set; }
        public float Value { get; private set; }

        [MethodImpl(AggressiveInlining)]
        static SetAnimationFloatEvent() {
            RegisterPoolablePool(new TypedPoolable<SetAnimationFloatEvent>());
        }

        [MethodImpl(AggressiveInlining)]
        public override SetAnimationFloatEvent Clone() {
            var ev = EventPool.GetTypedPoolable<SetAnimationFloatEvent>();

            ev.TargetEntity = TargetEntity;
            ev.ParameterName = ParameterName;
            ev.Value = Value;

            return ev;
        }

        [MethodImpl(AggressiveInlining)]
        protected override void OnEventReleased() {
            // ParameterName and Value are kept on release; both GetEvent and Clone overwrite them
            // before the instance is used again.
            TargetEntity = default;
        }

        [MethodImpl(AggressiveInlining)]
        public static SetAnimationFloatEvent GetEvent(Entity<Sim> targetEntity, string parameterName, float value) {
            var ev = EventPool.GetTypedPoolable<SetAnimationFloatEvent>();

            ev.TargetEntity = targetEntity;
            ev.ParameterName = parameterName;
            ev.Value = value;

            return ev;
        }
    }
}
