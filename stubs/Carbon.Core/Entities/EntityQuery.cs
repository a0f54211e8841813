// Stands in for the absent engine: the live entities that carry every required component, in id order.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Entities
{
    public struct EntityQuery<TEntity> where TEntity : EntityType
    {
        private readonly EntitySystem<TEntity> mSystem;
        private readonly Type[] mRequired;
        private readonly Type[] mExcluded;
        private List<EntityQueryConditioners> mConditioners;

        internal EntityQuery(EntitySystem<TEntity> system, Type[] required, Type[] excluded)
        {
            mSystem = system;
            mRequired = required;
            mExcluded = excluded;
            mConditioners = null;
            Range = Numerics.Q64.Real.MaxValue;
        }

        // How far from the asking entity the query looks, and the conditions its results meet.
        public Numerics.Q64.Real Range { get; set; }

        // A query of given entities rather than of components (none here: it lists by components).
        public bool HasSpecificEntities => false;

        public void AddConditioner(EntityQueryConditioners conditioner)
        {
            mConditioners ??= new List<EntityQueryConditioners>();
            if (!mConditioners.Contains(conditioner))
            {
                mConditioners.Add(conditioner);
            }
        }

        public void RemoveConditioner(EntityQueryConditioners conditioner) => mConditioners?.Remove(conditioner);

        // The query takes the asker's current surroundings (nothing is cached here).
        public void Refresh(Entity<TEntity> asker, object process)
        {
        }

        public void CopyFrom(EntityQuery<TEntity> other)
        {
            this = other;
            mConditioners = other.mConditioners == null ? null : new List<EntityQueryConditioners>(other.mConditioners);
        }

        // A measure of the query's entities (their number; a metric the entities do not carry
        // counts nothing).
        public Numerics.Q64.Real QueryMetric(AttributeMetric metric)
        {
            if (mSystem == null)
            {
                return Numerics.Q64.Real.Zero;
            }
            int count = 0;
            foreach (var entity in this)
            {
                ++count;
            }
            return count;
        }

        // The query's entities for the asker (the asker itself under the Self condition); false
        // when there are none.
        public bool ResultCollection(Entity<TEntity> asker, out Collections.Collection<Entity<TEntity>> results)
        {
            results = new Collections.Collection<Entity<TEntity>>();
            if (mConditioners != null && mConditioners.Contains(EntityQueryConditioners.Self))
            {
                if (asker.IsValid)
                {
                    results.Add(asker);
                }
                return results.Count > 0;
            }
            if (mSystem == null)
            {
                return false;
            }
            foreach (var entity in this)
            {
                results.Add(entity);
            }
            return results.Count > 0;
        }

        public EntityQuery<TEntity> HasAll<TComponent>() where TComponent : class
        {
            return new EntityQuery<TEntity>(mSystem, With(mRequired, typeof(TComponent)), mExcluded);
        }

        public EntityQuery<TEntity> HasNot<TComponent>(ComponentID<TEntity, TComponent> componentID) where TComponent : class
        {
            return new EntityQuery<TEntity>(mSystem, mRequired, With(mExcluded, typeof(TComponent)));
        }

        // Calls the action on every matching entity, in id order.
        public void Do<TArg1>(Action<Entity<TEntity>, TArg1> action, TArg1 arg1)
        {
            foreach (var entity in this)
            {
                action(entity, arg1);
            }
        }

        public void Do<TArg1, TArg2>(Action<Entity<TEntity>, TArg1, TArg2> action, TArg1 arg1, TArg2 arg2)
        {
            foreach (var entity in this)
            {
                action(entity, arg1, arg2);
            }
        }

        public EntityQuery<TEntity> Has<TComponent>(ComponentID<TEntity, TComponent> componentID) where TComponent : class
        {
            return HasAll<TComponent>();
        }

        // The matching entities as they stand now, in id order.
        public Entity<TEntity>[] ToArray()
        {
            var entities = new List<Entity<TEntity>>();
            foreach (var entity in this)
            {
                entities.Add(entity);
            }
            return entities.ToArray();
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
            foreach (var type in mExcluded)
            {
                if (entity.HasType(type))
                {
                    return false;
                }
            }
            return true;
        }

        private static Type[] With(Type[] types, Type type)
        {
            var result = new Type[types.Length + 1];
            types.CopyTo(result, 0);
            result[types.Length] = type;
            return result;
        }
    }
}
