/*
 * Defines two synchronous events that each carry one entity. The first is for an entity colliding
 * with the map, and the second is for an entity whose continuous collision was removed. Each takes
 * its instance from a pool in GetEvent and clears the entity on release before calling the base
 * release.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class EntityMapCollisionEvent : SynchronousEvent<EntityMapCollisionEvent>
    {
        public Entity<Sim> CollidingEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get{ return mCollidingEntity;}
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mCollidingEntity = value; }
        }
        private Entity<Sim> mCollidingEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityMapCollisionEvent GetEvent(Entity<Sim> entity)
        {
            EntityMapCollisionEvent entityMapCollisionEvent = GetNextSyncEvent();
            // A pooled instance may be reused, so the entity is always set here.
            entityMapCollisionEvent.CollidingEntity = entity;

            return entityMapCollisionEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            CollidingEntity = null;

            base.OnEventReleased();
        }
    }

    public sealed class RemoveContinuousCollisionEvent : SynchronousEvent<RemoveContinuousCollisionEvent>
    {
        public Entity<Sim> Entity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get{ return mEntity;}
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mEntity = value; }
        }
        private Entity<Sim> mEntity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RemoveContinuousCollisionEvent GetEvent(Entity<Sim> entity)
        {
            // RTSCollisionHelper raises this event when the last continuous collision request on
            // an entity is removed.
            RemoveContinuousCollisionEvent removeEnemyEvent = GetNextSyncEvent();
            removeEnemyEvent.Entity = entity;

            return removeEnemyEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity = null;

            base.OnEventReleased();
        }
    }
}
