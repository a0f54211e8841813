/*
 * Carries one entity of type TEntity in a pooled event. GetEvent takes an instance from the
 * sInstances pool and sets its entity. Clone builds a second pooled event from the same entity
 * through GetEvent. OnEventReleased hands the instance back, so a released instance may come back
 * from a later GetEvent holding another entity.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class EntityInitializationCompleteEvent<TEntity> : ExternalEvent<EntityInitializationCompleteEvent<TEntity>> where TEntity : EntityType
    {
        private Entity<TEntity> mEntity;

        public Entity<TEntity> Entity
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mEntity; }
            // The setter is private, so the entity is assigned only in GetEvent and stays fixed
            // until the instance is released.
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mEntity = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EntityInitializationCompleteEvent<TEntity> Clone()
        {
            EntityInitializationCompleteEvent<TEntity> entityInitializationCompleteEvent = GetEvent(Entity);

            return entityInitializationCompleteEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializationCompleteEvent<TEntity> GetEvent(Entity<TEntity> entity)
        {
            var anEvent = sInstances.Reserve();

            anEvent.Entity = entity;

            return anEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            sInstances.Release(this);
        }
    }
}
