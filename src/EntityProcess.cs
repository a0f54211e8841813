using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Resources;
using Carbon.Core.Services;
using Carbon.Core.Threading;
using Carbon.Core.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Owns one entity system, its component pools, the initializer registry and an ordered
    /// processor list; the entity creation paths all run the same blueprint-then-lifetime sequence.
    /// </summary>
    public abstract class EntityProcess<TEntity, TCreationPayload> : ISetUp, IDependentSubsystem, IEventSystem, IEventBroadcaster, IEventReceiver, IEntityMaker<TEntity, TCreationPayload>, IUse<PoolConfigProvider> where TEntity : EntityType where TCreationPayload : struct, IParentProvider<TEntity>
    {
        public IEventSystem EventSystem { [MethodImpl(MethodImplOptions.NoInlining)] get { return mEventSystem; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Post(EventBase evt)
        {
            mEventSystem.Post(evt);
        }

        /// <summary>
        /// The process posts through the event system its context shares, before its own SetUp
        /// hands that system to the processors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UseEventSystem(IConsistencyCheckedEventSystem eventSystem)
        {
            mEventSystem = eventSystem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddHandler<T>(Carbon.Core.Events.EventHandler<T> handler) where T : EventBase
        {
            mEventSystem.AddHandler(handler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveHandler<T>(Carbon.Core.Events.EventHandler<T> handler) where T : EventBase
        {
            mEventSystem.RemoveHandler(handler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAllHandlers()
        {
            mEventSystem.RemoveAllHandlers();
        }

        public EntitySystem<TEntity> EntitySystem { [MethodImpl(MethodImplOptions.NoInlining)] get { return mEntitySystem; } }

        /// <summary>
        /// The unit attributes of the process's entity prototypes, for the AI.
        /// </summary>
        public UnitAttributesTable UnitAttributesTable { [MethodImpl(MethodImplOptions.NoInlining)] get; } = new UnitAttributesTable();

        /// <summary>
        /// The process itself as the owner the AI looks entities up for.
        /// </summary>
        public EntityProcess<TEntity, TCreationPayload> Owner { [MethodImpl(MethodImplOptions.NoInlining)] get { return this; } }
        public PoolManager ComponentPools { [MethodImpl(MethodImplOptions.NoInlining)] get { return mComponentPools; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolConfigProvider>.Bind(PoolConfigProvider service)
        {
            mPoolConfigProvider = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolConfigProvider>.Unbind(PoolConfigProvider service)
        {
            // Only the bound service may be unbound.
            AssertUtility.Assert(mPoolConfigProvider == service);
            mPoolConfigProvider = null;
        }

        public abstract void SetUp();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void AddSubsystemDependents(ServiceContext context)
        {
            context.AddService(mRunningThreadAffinity);
        }

        /// <summary>
        /// The PoolConfigProvider must already be bound, since its PoolConfig is read here.
        /// Initialization components are pooled in this process's component pools.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetUp(int maxEntities, int maxComponentsPerEntity, Dictionary<Type, List<EntityInitializer<TEntity>>> initializers, Collection<Processor<TEntity, TCreationPayload>> processors)
        {
            mEntitySystem = new EntitySystem<TEntity>(maxEntities, maxComponentsPerEntity);
            // An entity's events go out through its process.
            mEntitySystem.Owner = this;
            mEntitySystem.EventSink = this;
            mComponentPools = new PoolManager(mPoolConfigProvider.PoolConfig, maxComponentsPerEntity);

            mInitializerRegistry = new EntityInitializerRegistry<TEntity>();
            EntityInitializationComponent<TEntity>.InitializePooledComponentID(mEntitySystem, mComponentPools);

            if (initializers != null)
            {
                foreach (var nextTypeToInitializers in initializers)
                {
                    foreach (var nextInitializer in nextTypeToInitializers.Value)
                    {
                        mInitializerRegistry.RegisterBehaviourInitializer(nextTypeToInitializers.Key, nextInitializer);
                    }
                }
            }

            mProcessors = processors;

            mProcessorServices = new ServiceContext();
            mProcessorServices.AddService<IEventSystem>(mEventSystem);
            mProcessorServices.AddService(mEntitySystem);
            mProcessorServices.AddService(mComponentPools);

            // Every processor adds its services before any processor's SetUp runs, so a SetUp can
            // rely on services added by processors later in the list. The processors' SetUp is
            // left to the service context they join (SimulationBase.SetUp), which binds their
            // services first and calls it once; set up here as well, they ran it twice, the
            // first time unbound.
            if(processors != null)
            {
                foreach(var nextProcessor in processors)
                {
                    nextProcessor.AddServicesToContext(mProcessorServices);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TearDown()
        {
            // Nulling the list makes a repeated TearDown, and any later ExecuteProcessors, do
            // nothing.
            if(mProcessors != null)
            {
                foreach(var nextProcessor in mProcessors)
                {
                    nextProcessor.TearDown();
                }
                mProcessors = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ExecuteProcessors(IConsistencyRecord consistencyRecord)
        {
            if(mProcessors != null)
            {
                var processorCount = mProcessors.Count;
                // Processors run in list order, with the count taken once before the loop.
                for (int iProcessor = 0; iProcessor < processorCount; ++iProcessor)
                {
                    var processor = mProcessors[iProcessor];

                    Name section = default;
                    if(consistencyRecord != null)
                    {
                        // Labels read like "EntityProcessor:42:<processor type>", tying the record
                        // to the tick and processor. Without a record, no section is opened.
                        section = new Name("EntityProcessor:" + EntitySystem.mTracker.mCurrentTickNumber + ":" + processor.GetType());
                        consistencyRecord.BeginSection(section);
                    }

                    processor.Process(this, consistencyRecord);

                    if(consistencyRecord != null)
                    {
                        consistencyRecord.EndSection(section);
                    }
                }

                // The entities registered for reaping during the frame go once every processor
                // has run, so none vanishes in the middle of another processor's pass.
                foreach (Entity<TEntity> entity in mEntitiesToReap)
                {
                    DespawnEntity(entity);
                }
                mEntitiesToReap.Clear();

                if(consistencyRecord != null)
                {
                    // The frame's record closes with the entities alive and the checksum of every
                    // event posted so far, so a difference in either shows in the frame's checksum.
                    consistencyRecord.AddElement(kEntityCountLabel, EntitySystem.Count);
                    consistencyRecord.AddElement(kEventLabel, mEventSystem.EventChecksum);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Entity<TEntity> MakeEntity(string debugLabel)
        {
            var retEntity = mEntitySystem.CreateEntity(debugLabel);
            return retEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Entity<TEntity> MakeAndInitializeEntity(EntityMakerPayload<TCreationPayload> entityDescriptor)
        {
            var retEntity = mEntitySystem.CreateEntity(entityDescriptor.Label);
            var blueprint = entityDescriptor.Blueprint;

            AssertUtility.Assert(blueprint != null);
            AssertUtility.Assert(blueprint.Validator == null || (blueprint.Validator.Resolved != null && blueprint.Validator.Resolved.Validate(blueprint, new System.Text.StringBuilder())));
            
            // Order matters: buffs are preprocessed and the blueprint is marked initialized, then
            // the subclass hook sees the payload, then the entity is advanced to the lifetime
            // stage the payload asks for, then the post hook runs.
            mInitializerRegistry.InitializeEntityWithBlueprint(retEntity, blueprint, entityDescriptor.CreationPayload.ParentEntity);
            OnEntityPreInitialize(retEntity, entityDescriptor.CreationPayload);
            
            mInitializerRegistry.UpdateExistingEntityLifetime(retEntity, entityDescriptor.LifetimeStage);

            OnEntityPostInitialize(retEntity, entityDescriptor.LifetimeStage);

            // The entity is made: handlers that tag or track new entities see it with its
            // components.
            Post(EntityInitializationCompleteEvent<TEntity>.GetEvent(retEntity));

            return retEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeEntity(Entity<TEntity> entity, EntityMakerPayload<TCreationPayload> entityDescriptor)
        {
            mInitializerRegistry.InitializeEntityWithBlueprint(entity, entityDescriptor.Blueprint, entityDescriptor.CreationPayload.ParentEntity);
            OnEntityPreInitialize(entity, entityDescriptor.CreationPayload);
            mInitializerRegistry.UpdateExistingEntityLifetime(entity, entityDescriptor.LifetimeStage);
            OnEntityPostInitialize(entity, entityDescriptor.LifetimeStage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateEntityLifetimeStage(Entity<TEntity> evolvingEntity, EntityLifetimeStage newStage)
        {
            // The registry returns early when newStage is not later than the current stage, but
            // the post hook still runs.
            mInitializerRegistry.UpdateExistingEntityLifetime(evolvingEntity, newStage);

            OnEntityPostInitialize(evolvingEntity, newStage);
        }

        /// <summary>
        /// The process as the world the AI's infrastructure names: its entities and deferrals.
        /// </summary>
        public ProcessWorld<TEntity, TCreationPayload> World => new ProcessWorld<TEntity, TCreationPayload>(this);

        /// <summary>
        /// The process as the broadcaster of its events.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEventBroadcaster GetEventBroadcaster()
        {
            return this;
        }

        /// <summary>
        /// Runs the pass on every live entity, with the process (the pass picks the entities it
        /// acts on).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForEach(Action<Entity<TEntity>, EntityProcess<TEntity, TCreationPayload>, IConsistencyRecord> pass)
        {
            var entities = new List<Entity<TEntity>>();
            foreach (Entity<TEntity> entity in mEntitySystem.Query())
            {
                entities.Add(entity);
            }
            foreach (Entity<TEntity> entity in entities)
            {
                pass(entity, this, null);
            }
        }

        /// <summary>
        /// The grid layer of the kind that the game map the processors were given holds (null
        /// without a map or such a layer).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T CreateLayer<T>() where T : class, Carbon.Core.Grid.IGridLayer
        {
            return mProcessorServices.HasService<Carbon.Core.Map.RTSGameMap>() ? mProcessorServices.Get<Carbon.Core.Map.RTSGameMap>().GetLayer<T>() : null;
        }

        /// <summary>
        /// The entity is taken out of the game with its children: despawned once the frame's
        /// processors have run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterForReaping(Entity<TEntity> entity)
        {
            if (!entity.IsValid)
            {
                return;
            }
            for (int i = entity.Children.Count - 1; i >= 0; --i)
            {
                RegisterForReaping(entity.Children[i]);
            }
            mEntitiesToReap.Add(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DespawnEntity(Entity<TEntity> entityToDespawn)
        {
            mEntitySystem.DestroyEntity(entityToDespawn);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnEntityPreInitialize(Entity<TEntity> entity, TCreationPayload descriptorPayload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnEntityPostInitialize(Entity<TEntity> entity, EntityLifetimeStage updatedToLifetime)
        {
        }
        
        private readonly Name kEntityCountLabel = new Name("EntityCount");
        private readonly Name kEventLabel = new Name("Event");

        private IConsistencyCheckedEventSystem mEventSystem = new ThreadSafeEventSystem();
        protected readonly ThreadAffinity mRunningThreadAffinity = new ThreadAffinity();

        private EntitySystem<TEntity> mEntitySystem;
        private PoolManager mComponentPools;
        private EntityInitializerRegistry<TEntity> mInitializerRegistry;
        private Collection<Processor<TEntity, TCreationPayload>> mProcessors;
        private readonly List<Entity<TEntity>> mEntitiesToReap = new List<Entity<TEntity>>();

        protected ServiceContext mProcessorServices;
        PoolConfigProvider mPoolConfigProvider;
    }
}
