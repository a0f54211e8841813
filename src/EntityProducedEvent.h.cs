/*
 * A pooled event reporting that a producer made an entity from a blueprint. GetEvent reserves an
 * instance and fills all three fields through private setters, so handlers can read them but not
 * change them. Clone makes a separate pooled copy through GetEvent, and OnEventReleased clears the
 * blueprint and sets both entities to None before the instance is reused.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation {
    public sealed class EntityProducedEvent : ExternalEvent<EntityProducedEvent> {
        EntityBlueprint mBlueprint;
        public EntityBlueprint Blueprint {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mBlueprint;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
                mBlueprint = value;
            }
        }

        Entity<Sim> mProducer;
        public Entity<Sim> Producer {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mProducer;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
                mProducer = value;
            }
        }

        Entity<Sim> mProducedEntity;
        public Entity<Sim> ProducedEntity {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mProducedEntity;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
                mProducedEntity = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EntityProducedEvent Clone() {
            return GetEvent(mBlueprint, mProducer, mProducedEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityProducedEvent GetEvent(EntityBlueprint blueprint, Entity<Sim> producer, Entity<Sim> producedEntity) {
            // All three values are set together; no other public path writes them.
            EntityProducedEvent ev = Reserve();
            ev.Blueprint = blueprint;
            ev.Producer = producer;
            ev.ProducedEntity = producedEntity;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() {
            // Dropping the blueprint reference keeps a pooled instance from holding on to it
            // between uses.
            mBlueprint = null;
            mProducer = Entity<Sim>.None;
            mProducedEntity = Entity<Sim>.None;
        }

    }
}
