/*
 * A pooled event naming one entity. GetEvent reserves an instance and sets the entity, Clone makes
 * a separate copy the same way, and OnEventReleased resets the entity to None.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation {
    public sealed class PlayerControllableEntityCreatedEvent : ExternalEvent<PlayerControllableEntityCreatedEvent> {
        Entity<Sim> mEntity;
        public Entity<Sim> Entity {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mEntity;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
                mEntity = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PlayerControllableEntityCreatedEvent Clone() {
            return GetEvent(mEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PlayerControllableEntityCreatedEvent GetEvent(Entity<Sim> entity) {
            PlayerControllableEntityCreatedEvent ev = Reserve();
            // The setter is private, so GetEvent is the only way the entity gets set.
            ev.Entity = entity;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() {
            mEntity = Entity<Sim>.None;
        }

    }
}
