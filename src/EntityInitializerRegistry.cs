using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Maps blueprint element types to the initializers that build them, and advances entities
    /// through lifetime stages by running each stage's elements in turn. The initializers are
    /// registered by the type of the blueprint element they read (Sim.Simulation.SetUp); an
    /// element with no initializer is data that others read and is skipped. (The buff
    /// pre-processing, initialization manifests, evaluation trees, element filters and pool
    /// profiles of another version have no counterpart here.)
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
            AssertUtility.Assert(entityBlueprint != null);
            var init = EntityInitializationComponent<TEntity>.Reserve(entityBlueprint);
            init.CurrentLifetimeStage = EntityLifetimeStage.None;
            entityToInitialize.AddComponent(init);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateExistingEntityLifetime(Entity<TEntity> entityToUpdate, EntityLifetimeStage stageToInitialize)
        {
            var entityInitialization = entityToUpdate.GetComponent<EntityInitializationComponent<TEntity>>();

            //If the incoming stage is equal to or occurs before the current state, we can exit.
            if(stageToInitialize <= entityInitialization.CurrentLifetimeStage)
            {
                return;
            }

            // Each pass collects and runs every stage after the current one up to
            // stageToInitialize; CallInitializers advances the stage as each one is done, and the
            // pass ends at stageToInitialize.
            while(stageToInitialize > entityInitialization.CurrentLifetimeStage)
            {
                var toInit = mLifetimeStageEBPCollectionPool.Get();

                GetInitializeElementsForLifetime(ref toInit, stageToInitialize, entityInitialization);

                CallInitializers(toInit, entityToUpdate, entityInitialization, stageToInitialize);

                entityInitialization.CurrentLifetimeStage = stageToInitialize;

                // Before the collections go back to the pool, every element is nulled out.
                foreach(var collection in toInit.Values)
                {
                    for(int iElement = 0; iElement < collection.Count; ++iElement)
                    {
                        collection[iElement] = null;
                    }
                    ObjectPool<Collection<EntityBlueprintElement>>.Static.Return(collection);
                }

                // The dictionary must be empty when pooled, or stale stage entries would be reused
                // on the next Get.
                toInit.Clear();
                mLifetimeStageEBPCollectionPool.Return(toInit);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetInitializeElementsForLifetime(ref LifetimeStageEBPECollection initializeElements, EntityLifetimeStage stage, EntityInitializationComponent<TEntity> initComponent)
        {
            // Covers every stage after the current one up to and including the target. Within each
            // stage, the elements come in blueprint order.
            for(EntityLifetimeStage currentStage = initComponent.CurrentLifetimeStage + 1; currentStage <= stage; ++currentStage)
            {
                // The entity is built from one blueprint.
                {
                    EntityBlueprint nextBlueprint = initComponent.Blueprint;

                    var elementList = nextBlueprint.ElementsArray;
                    var count = elementList.Length;
                    for (var iElement = 0; iElement < count; ++iElement)
                    {
                        var element = elementList[iElement].Resolved;

                        if(element.ActivationStage == currentStage)
                        {
                            Collection<EntityBlueprintElement> currentCollection = null;
                            if (!initializeElements.TryGetValue(currentStage, out currentCollection))
                            {
                                currentCollection = ObjectPool<Collection<EntityBlueprintElement>>.Static.Get();
                                currentCollection.Clear();
                                initializeElements[currentStage] = currentCollection;
                            }

                            currentCollection.Add(element);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CallInitializers(Dictionary<EntityLifetimeStage, Collection<EntityBlueprintElement>> initializeElements, Entity<TEntity> entityToInitialize, EntityInitializationComponent<TEntity> entityInitialization, EntityLifetimeStage stageToInitialize)
        {
            for (EntityLifetimeStage currentLifetime = entityInitialization.CurrentLifetimeStage + 1; currentLifetime <= stageToInitialize; ++currentLifetime)
            {
                Collection<EntityBlueprintElement> elementsForLifetime;
                if (!initializeElements.TryGetValue(currentLifetime, out elementsForLifetime))
                {
                    // A stage with no collected elements is passed over.
                    continue;
                }

                for (int iElement = 0; iElement < elementsForLifetime.Count; ++iElement)
                {
                    EntityBlueprintElement element = elementsForLifetime[iElement];
                    InitializeElementForEntity(entityToInitialize, element, entityInitialization.Blueprint);
                }

                // The stage is reached once its elements have run, so they still see the stage
                // before it.
                entityInitialization.CurrentLifetimeStage = currentLifetime;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InitializeElementForEntity(Entity<TEntity> entity, EntityBlueprintElement element, EntityBlueprint entityBlueprint)
        {
            // Every initializer registered for the element's type runs; the result is true if any
            // ran.
            List<EntityInitializer<TEntity>> initializers = GetInititalizers(element.GetType());

            bool initializeExecuted = false;
            EntityInitializer<TEntity> initializer = null;
            for (int i = 0; initializers != null && i < initializers.Count; ++i)
            {
                initializer = initializers[i];

                initializer(entity, element, entityBlueprint);
                initializeExecuted = true;
            }
            return initializeExecuted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<EntityInitializer<TEntity>> GetInititalizers(Type type)
        {
            List<EntityInitializer<TEntity>> retInitList;
            if(mInitializers.TryGetValue(type, out retInitList))
            {
                return retInitList;
            }

            // Base types are searched in order up the hierarchy; the first registration found
            // wins. Having none gives none: the element is data that others read.
            while (type.BaseType != null)
            {
                if (mInitializers.TryGetValue(type, out retInitList))
                {
                    return retInitList;
                }

                type = type.BaseType;
            }

            return null;
        }

        private const int kMaxNestedEntityCreation = 5;
        private readonly Dictionary<Type, List<EntityInitializer<TEntity>>> mInitializers = new Dictionary<Type, List<EntityInitializer<TEntity>>>();

        private readonly StackPool<LifetimeStageEBPECollection> mLifetimeStageEBPCollectionPool = new StackPool<LifetimeStageEBPECollection>(10);
    }
}
