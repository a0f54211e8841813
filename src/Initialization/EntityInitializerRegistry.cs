using Carbon.Core.Entities;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Maps blueprint element types to the initializers that build them, and advances entities
    /// through lifetime stages: when an entity reaches a stage, every element of its blueprint
    /// that activates at that stage runs its initializers.
    /// </summary>
    public sealed class EntityInitializerRegistry<TEntity> where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterBehaviourInitializer(Type type, EntityInitializer<TEntity> initializer)
        {
            List<EntityInitializer<TEntity>> initList;
            if (!mInitializers.TryGetValue(type, out initList))
            {
                initList = new List<EntityInitializer<TEntity>>();
                mInitializers.Add(type, initList);
            }
            initList.Add(initializer);
        }

        /// <summary>
        /// The entity starts at stage None with the blueprint it is built from; no element runs
        /// until UpdateExistingEntityLifetime.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeEntityWithBlueprint(Entity<TEntity> entityToInitialize, EntityBlueprint entityBlueprint, Entity<TEntity> parent)
        {
            var initialization = EntityInitializationComponent<TEntity>.Reserve(entityBlueprint);
            initialization.CurrentLifetimeStage = EntityLifetimeStage.None;
            entityToInitialize.AddComponent(initialization);
        }

        /// <summary>
        /// Runs every stage after the current one up to stageToInitialize, in stage order; within a
        /// stage, elements run in blueprint order. A stage equal to or before the current one
        /// changes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateExistingEntityLifetime(Entity<TEntity> entityToUpdate, EntityLifetimeStage stageToInitialize)
        {
            var initialization = entityToUpdate.GetComponent<EntityInitializationComponent<TEntity>>();
            if (stageToInitialize <= initialization.CurrentLifetimeStage)
            {
                return;
            }

            var blueprint = initialization.Blueprint;
            var elements = blueprint.ElementsArray;
            EntityLifetimeStage nextStage;
            while (TryGetNextStage(elements, initialization.CurrentLifetimeStage, stageToInitialize, out nextStage))
            {
                for (int iElement = 0; iElement < elements.Length; ++iElement)
                {
                    var element = elements[iElement].Resolved;
                    if (element.ActivationStage == nextStage)
                    {
                        InitializeElementForEntity(entityToUpdate, element, blueprint);
                    }
                }
                initialization.CurrentLifetimeStage = nextStage;
            }

            initialization.CurrentLifetimeStage = stageToInitialize;
        }

        /// <summary>
        /// The earliest activation stage of the blueprint's elements that lies after afterStage and
        /// not after upToStage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetNextStage(Carbon.Attributes.Reference<EntityBlueprintElement>[] elements, EntityLifetimeStage afterStage, EntityLifetimeStage upToStage, out EntityLifetimeStage nextStage)
        {
            bool found = false;
            nextStage = upToStage;
            for (int iElement = 0; iElement < elements.Length; ++iElement)
            {
                var stage = elements[iElement].Resolved.ActivationStage;
                if (stage > afterStage && stage <= nextStage)
                {
                    nextStage = stage;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Every initializer registered for the element's type, or else for its nearest base type,
        /// runs; an element with none is data that others read and is skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeElementForEntity(Entity<TEntity> entity, EntityBlueprintElement element, EntityBlueprint entityBlueprint)
        {
            for (Type type = element.GetType(); type != null; type = type.BaseType)
            {
                List<EntityInitializer<TEntity>> initializers;
                if (mInitializers.TryGetValue(type, out initializers))
                {
                    for (int i = 0; i < initializers.Count; ++i)
                    {
                        initializers[i](entity, element, entityBlueprint);
                    }
                    return;
                }
            }
        }

        private readonly Dictionary<Type, List<EntityInitializer<TEntity>>> mInitializers = new Dictionary<Type, List<EntityInitializer<TEntity>>>();
    }
}
