using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.DataSerialization;
using Carbon.Core.Diagnostic;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Maps blueprint element types to the initializers that build them, and advances entities
    /// through lifetime stages by running each stage's elements in turn.
    /// </summary>
    public sealed class EntityInitializerRegistry<TEntity> where TEntity : EntityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterBuffInitializer(EntityInitializer<TEntity> initializer)
        {
            List<EntityInitializer<TEntity>> initList;
            // Buff initializers are stored under BuffedEntityLifetimeComponent and also kept in a
            // separate list that PreprocessEntityForBuffs searches by element type.
            if (!mInitializers.TryGetValue(typeof(BuffedEntityLifetimeComponent<TEntity>), out initList))
            {
                initList = new List<EntityInitializer<TEntity>>();
                mInitializers.Add(typeof(BuffedEntityLifetimeComponent<TEntity>), initList);
            }
            initList.Add(initializer);

            mBuffInitializers.Add(initializer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeTypeCapacity(Type type, int capacity)
        {
            PoolManager poolManager = ServiceContext.Static.GetService<PoolManager>();
            DataManager dataManager = ServiceContext.Static.GetService<DataManager>();

            // A container type is expanded into its inner types recursively; each must be an
            // IComponent. A pool is added only when the type has a "<type name>PooledHelper"
            // profile, for example "HealthComponentPooledHelper", that the pool interpreter
            // matches.
            var componentContainer = type.GetCustomAttribute<ComponentContainerAttribute>();
            if (componentContainer != null)
            {
                foreach (var innerType in componentContainer.InnerTypes)
                {
                    InitializeTypeCapacity(innerType, capacity);

                    AssertUtility.Assert(typeof(IComponent<TEntity>).IsAssignableFrom(innerType), innerType.FullName + " is not an IComponent");

                    var managerPool = dataManager.FindProfile<ManagerObjectPoolProfile>(innerType.Name + "PooledHelper");

                    PoolInterpreter interp = ServiceContext.Static.GetService<PoolConfigProvider>().Configurations.GetPoolInterpreter<PoolInterpreter>();
                    if (interp.Matches(managerPool))
                    {
                        poolManager.Add(innerType, new IndexedPoolProvider(capacity, innerType), 0);
                        Logger.LogDebug("Pool ({0}) added via Init Reg", innerType);
                    }
                }
            }
            else
            {
                AssertUtility.Assert(typeof(IComponent<TEntity>).IsAssignableFrom(type), type.FullName + " is not an IComponent");

                var managerPool = dataManager.FindProfile<ManagerObjectPoolProfile>(type.Name + "PooledHelper");
                PoolInterpreter interp = ServiceContext.Static.GetService<PoolConfigProvider>().Configurations.GetPoolInterpreter<PoolInterpreter>();
                if (interp.Matches(managerPool))
                {
                    poolManager.Add(type, new IndexedPoolProvider(capacity, type), 0);
                    Logger.LogDebug("Pool ({0}) added via Init Reg", type);
                }
            }
        }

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeEntityWithBlueprint(Entity<TEntity> entityToInitialize, EntityBlueprint entityBlueprint, Entity<TEntity> parent)
        {
            // The blueprint must contain an initialization manifest with the Entity stage
            // initialized. Buffs are preprocessed before IsBlueprintInitialized is set.
            AssertUtility.Assert(entityBlueprint.GetElement<EntityInitializationManifest<TEntity>>().IsLifetimeInitialized((int)EntityLifetimeStage.Entity));
            PreprocessEntityForBuffs(entityToInitialize, entityBlueprint, parent);
            var init = entityToInitialize.GetComponentByTypeId(EntityInitializationComponent<TEntity>.GetManagerTypeId());
            init.IsBlueprintInitialized = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateExistingEntityLifetime(Entity<TEntity> entityToUpdate, EntityLifetimeStage stageToInitialize)
        {
            var entityInitialization = entityToUpdate.GetComponentByTypeId(EntityInitializationComponent<TEntity>.GetManagerTypeId());

            //If the incoming stage is equal to or occurs before the current state, we can exit.
            if(stageToInitialize <= entityInitialization.LifetimeStage)
            {
                return;
            }

            // Each pass collects and runs every stage after the current one up to
            // stageToInitialize. The loop ends only when the initializers advance LifetimeStage to
            // that stage; otherwise another pass runs.
            while(stageToInitialize > entityInitialization.LifetimeStage)
            {
                var toInit = mLifetimeStageEBPCollectionPool.Get();

                GetInitializeElementsForLifetime(ref toInit, stageToInitialize, entityInitialization);

                foreach(var elementCollection in toInit)
                {
                    // Elements carrying BuffGrantingAttribute are left out of the check that the
                    // manifest is present.
                    AssertUtility.Assert(IC.IsContained(typeof(EntityInitializationManifest<TEntity>), (from e in elementCollection.Value where e.GetType().GetCustomAttribute<BuffGrantingAttribute>() == null select e.GetType())), "Initailization Manifest was not in the list of blueprint elements to initialize. Every blueprint requires this component to function.");
                }

                CallInitializers(toInit, entityToUpdate, entityInitialization, stageToInitialize);

                // Before the collections go back to the pool, every element except
                // blueprint-joining initializers is nulled out.
                foreach(var collection in toInit.Values)
                {
                    for(int iElement = 0; iElement < collection.Count; ++iElement)
                    {
                        if(!(collection[iElement] is IBlueprintJoiningEntityInitializer))
                        {
                            collection[iElement] = null;
                        }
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
            // stage, appended elements come first, then the combined blueprint, then each
            // blueprint in mBlueprints order. Only elements whose filters accept the parent are
            // collected.
            for(EntityLifetimeStage currentStage = initComponent.LifetimeStage + 1; currentStage <= stage; ++currentStage)
            {
                foreach (var nextBlueprint in initComponent.mAppendedBlueprint)
                {
                    foreach (var appendedPair in nextBlueprint.mAppendedElements)
                    {
                        EntityBlueprintElement element = appendedPair.Value;
                        if (element.LifetimePoint == currentStage && FilterUtility.AppliesToFilters(element, initComponent.GetParent()))
                        {
                            Collection<EntityBlueprintElement> currentCollection = null;
                            if (!initializeElements.TryGetValue(currentStage, out currentCollection))
                            {
                                // Pooled collections may still hold elements from earlier use, so
                                // they are cleared on Get.
                                currentCollection = ObjectPool<Collection<EntityBlueprintElement>>.Static.Get();
                                currentCollection.Clear();
                                initializeElements[currentStage] = currentCollection;
                            }

                            currentCollection.Add(element);
                        }
                    }
                }

                // Index -1 stands for the combined blueprint, before the listed blueprints.
                for (int iBlueprint = -1; iBlueprint < initComponent.mBlueprints.Count; ++iBlueprint)
                {
                    EntityBlueprint nextBlueprint = iBlueprint >= 0 ? initComponent.mBlueprints[iBlueprint] : null;

                    var elementList = nextBlueprint != null ? nextBlueprint.ElementsArray : initComponent.mCombined.ElementsArray;
                    var count = elementList.Length;
                    for (var iElement = 0; iElement < count; ++iElement)
                    {
                        var element = elementList[iElement].Resolved;

                        if(element.LifetimePoint == currentStage && FilterUtility.AppliesToFilters(element, initComponent.GetParent()))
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
            for (EntityLifetimeStage currentLifetime = entityInitialization.LifetimeStage + 1; currentLifetime <= stageToInitialize; ++currentLifetime)
            {
                // For each stage, the appended evaluator runs before that stage's elements, and
                // the evaluator at the stage index runs after them.
                if(entityInitialization.mAppendedEvaluators.TryGetValue(currentLifetime, out EvaluationTreeEvaluator eval))
                {
                    eval.ProcessTreeResult(entityToInitialize);
                }

                Collection<EntityBlueprintElement> elementsForLifetime;
                if (!initializeElements.TryGetValue(currentLifetime, out elementsForLifetime))
                {
                    // A stage with no collected elements skips the evaluator at its stage index;
                    // the appended evaluator has already run.
                    continue;
                }

                for (int iElement = 0; iElement < elementsForLifetime.Count; ++iElement)
                {
                    EntityBlueprintElement element = elementsForLifetime[iElement];
                    if (FilterUtility.AppliesToFilters(element, entityInitialization.GetParent()))
                    {
                        if (InitializeElementForEntity(entityToInitialize, element, entityInitialization.Combined))
                        {
                            var iJoin = element as IBlueprintJoiningEntityInitializer;
                            if (iJoin != null)
                            {
                                // Joining elements are notified only when at least one initializer
                                // actually ran for them.
                                iJoin.OnInitialized(entityToInitialize, null);
                            }
                        }
                    }
                }

                EvaluationTreeEvaluator evaluator = entityInitialization.GetEvaluatorAt((int)currentLifetime);
                if (evaluator == null)
                {
                    continue;
                }

                evaluator.ProcessTreeResult(entityToInitialize);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PreprocessEntityForBuffs(Entity<TEntity> entity, EntityBlueprint entityBlueprint, Entity<TEntity> parent)
        {
            var entityInitialize = entity.GetComponentByTypeId(EntityInitializationComponent<TEntity>.GetManagerTypeId());

            var entBuffInitializers = entity.GetComponent<BuffInitializationComponent<TEntity>>();

            // Passes repeat while any work item advanced, up to 10 times. Each pass walks stages
            // from Entity through Initialize and advances every buff work item to the current
            // stage.
            int kPreprocessingInitLimit = 10;
            EntityInitializer<TEntity> initializer = null;
            EntityLifetimeStage lifeState = EntityLifetimeStage.Entity;
            int loopGuard = 0;
            bool foundInitToProcess = false;
            bool waitForUpdate = false;
            do
            {
                foundInitToProcess = false;
                for (lifeState = EntityLifetimeStage.Entity; lifeState <= EntityLifetimeStage.Initialize; ++lifeState)
                {
                    int count = entBuffInitializers.mBuffInitializerWork.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        var bir = entBuffInitializers.mBuffInitializerWork[i];
                        initializer = null;
                        // No break, so when several buff initializers share an element type, the
                        // last one registered wins.
                        for (int j = 0; j < mBuffInitializers.Count; ++j)
                        {
                            var otherInitializer = mBuffInitializers[j];
                            if (otherInitializer.Element.GetType() == bir.Element.GetType())
                            {
                                initializer = otherInitializer;
                            }
                        }
                        AssertUtility.Assert(initializer != null);
                        AssertUtility.Assert(initializer.Element.LifetimePoint == EntityLifetimeStage.Entity);
                        AssertUtility.Assert(bir.LifetimeStage >= EntityLifetimeStage.Entity);
                        AssertUtility.Assert(bir.LifetimeStage <= EntityLifetimeStage.Initialize);
                        while (bir.LifetimeStage < lifeState)
                        {
                            int argi = 0;
                            var prependedList_iter = bir.mPrependedList;
                            int prependedListCount = prependedList_iter.Count;
                            foreach (var prependedData in prependedList_iter)
                            {
                                if (prependedData.mIndex == argi++ && prependedData.mLifetime == bir.LifetimeStage + 1) // Would create out of range exception otherwise.
                                {
                                    if (prependedData.mIndex == prependedListCount - 1)
                                    {
                                        bir.mPrependedList.Add(new PrependedQuality()
                                        {
                                            mBuffLifetimeComponent = null,
                                            mQuality = new QualityContainer(),
                                            mIndex = prependedData.mIndex,
                                            mLifetime = prependedData.mLifetime
                                        });
                                    }
                                    bir.mPrependedList[prependedData.mIndex] = prependedData;
                                }
                            }
                            // On reaching Initialize, effect-applier elements attach each
                            // prepended buff lifetime component to the entity's
                            // BuffLifetimeComponent, add a reference to it and raise the
                            // manifest's initialized buff count.
                            if (bir.LifetimeStage + 1 == EntityLifetimeStage.Initialize)
                            {
                                var newComponent = entityInitialize.Combined.GuaranteeComponent(initializer.Element, (int)entityInitialize.LifetimeStage) as BuffedEntityLifetimeComponent<TEntity>;
                                if (bir.Element.GetType().GetCustomAttribute<EBPCEffectApplierAttribute>() != null)
                                {
                                    prependedList_iter = bir.mPrependedList;
                                    foreach (var prependedData in prependedList_iter)
                                    {
                                        var manifest = entBuffInitializers.BuffManifest;
                                        if (prependedData.mBuffLifetimeComponent != null)
                                        {
                                            var buffLifetimeComponent = entity.GuaranteeComponent<BuffLifetimeComponent<TEntity>>(manifest.mTotalInitializedBuffCount);
                                            // The component is added to the entity only when it
                                            // has no active buffs yet.
                                            if (buffLifetimeComponent.mActiveBuffs.Count == 0)
                                            {
                                                entity.AddComponent(buffLifetimeComponent);
                                            }
                                            buffLifetimeComponent.AddComponent(prependedData.mBuffLifetimeComponent);
                                            prependedData.mBuffLifetimeComponent.AddRef();
                                            ++manifest.mTotalInitializedBuffCount;
                                        }
                                    }
                                }
                            }
                            bir.ProcessTreeResult(entity);
                            ++bir.LifetimeStage;
                            foundInitToProcess = true;
                        }
                    }
                    for (int i = 0; i < entBuffInitializers.mBuffInitializerWork.Count; ++i)
                    {
                        var bir = entBuffInitializers.mBuffInitializerWork[i];
                        // With waitForUpdate false, the cutoff is Initialize itself; true would
                        // lower it by one stage. Decrementing i after RemoveAt keeps the next item
                        // from being skipped.
                        if (bir.LifetimeStage > (EntityLifetimeStage)(((int)EntityLifetimeStage.Initialize) - waitForUpdate.AsByte()))
                        {
                            entBuffInitializers.mBuffInitializerWork.RemoveAt(i);
                            i--;
                        }
                    }
                }
                ++loopGuard;
            } while (foundInitToProcess && loopGuard < kPreprocessingInitLimit);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InitializeElementForEntity(Entity<TEntity> entity, EntityBlueprintElement element, EntityBlueprint entityBlueprint)
        {
            // Every initializer registered for the element's type runs when the filters accept the
            // parent; the result is true if any ran.
            List<EntityInitializer<TEntity>> initializers = GetInititalizers(element.GetType());

            bool initializeExecuted = false;
            EntityInitializer<TEntity> initializer = null;
            for (int i = 0; i < initializers.Count; ++i)
            {
                initializer = initializers[i];

                AssertUtility.Assert(initializer.Element.LifetimePoint == element.LifetimePoint);

                if (FilterUtility.AppliesToFilters(element, entity.GetParent()))
                {
                    initializer.Initialize(entity, element, entityBlueprint);
                    initializeExecuted = true;
                }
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
            // wins. Having none throws.
            while (type.BaseType != null)
            {
                if (mInitializers.TryGetValue(type, out retInitList))
                {
                    return retInitList;
                }

                type = type.BaseType;
            }

            throw new Exception($"No associated EntityInitializer exists for {type.FullName}");
        }

        private const int kMaxNestedEntityCreation = 5;
        private readonly Dictionary<Type, List<EntityInitializer<TEntity>>> mInitializers = new Dictionary<Type, List<EntityInitializer<TEntity>>>();
        private List<EntityInitializer<TEntity>> mBuffInitializers = new List<EntityInitializer<TEntity>>();

        private readonly StackPool<LifetimeStageEBPECollection> mLifetimeStageEBPCollectionPool = new StackPool<LifetimeStageEBPECollection>(10);
    }
}
