// Stands in for the absent engine: the live entities that carry every required component, in id order.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Entities
{
    public readonly struct EntityQuery<TEntity> where TEntity : EntityType
    {
        private readonly EntitySystem<TEntity> mSystem;
        private readonly Type[] mRequired;

        internal EntityQuery(EntitySystem<TEntity> system, Type[] required)
        {
            mSystem = system;
            mRequired = required;
        }

        public EntityQuery<TEntity> HasAll<TComponent>() where TComponent : class
        {
            var required = new Type[mRequired.Length + 1];
            mRequired.CopyTo(required, 0);
            required[mRequired.Length] = typeof(TComponent);
            return new EntityQuery<TEntity>(mSystem, required);
        }

        public EntityQuery<TEntity> Has<TComponent>(ComponentID<TEntity, TComponent> componentID) where TComponent : class
        {
            return HasAll<TComponent>();
        }

        public IEnumerator<Entity<TEntity>> GetEnumerator()
        {
            foreach (var entity in mSystem.LiveEntities())
            {
                if (Matches(entity))
                {
                    yield return entity;
                }
            }
        }

        private bool Matches(Entity<TEntity> entity)
        {
            foreach (var type in mRequired)
            {
                if (!entity.HasType(type))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
