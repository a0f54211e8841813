/*
 * A pooled event naming the caster whose ability order queue has just become empty. GetEvent takes
 * an instance from the event pool and sets the caster, and OnEventReleased puts the caster back to
 * None, so a reused instance names nobody until it is filled again.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation {
    public sealed class AbilityOrderQueueClearedEvent : ExternalEvent<AbilityOrderQueueClearedEvent> {
        Entity<Sim> mCasterEntity;
        public Entity<Sim> CasterEntity {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mCasterEntity;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                mCasterEntity = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AbilityOrderQueueClearedEvent Clone() {
            return GetEvent(mCasterEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrderQueueClearedEvent GetEvent(Entity<Sim> casterEntity) {
            AbilityOrderQueueClearedEvent ev = Reserve();
            ev.CasterEntity = casterEntity;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() {
            mCasterEntity = Entity<Sim>.None;
        }

    }
}
