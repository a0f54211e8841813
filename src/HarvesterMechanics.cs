using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Entities.Lookup;
using Carbon.Core.Events;
using Carbon.Core.Graph;
using Carbon.Core.Grid;
using Carbon.Core.Lookup;
using Carbon.Core.Map;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Pipeline;
using Carbon.Core.Properties;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    #region Target Finder

    [AttributeType]
    public sealed class HarvesterTargetFinderAttributes : TargetFinderAttributesBase
    {
        #region Fields

        private HarvesterTargetType targetType;

        #endregion

        #region Attributes

        [PropertyMetadata(true, "Target Type", "Harvester", "Which type of the entity the harvester must look for")]
        public HarvesterTargetType TargetType                   { [MethodImpl(MethodImplOptions.NoInlining)] get => targetType; [MethodImpl(MethodImplOptions.NoInlining)] set => targetType = value; }

        #endregion

        #region Construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HarvesterTargetFinderAttributes() 
        { }

        #endregion

        #region Type Retrieval

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetTargetFinderType()
        {
            switch (targetType)
            {
                case HarvesterTargetType.Node:
                    return typeof(NodeTargetFinder);

                case HarvesterTargetType.Dropoff:
                    return typeof(DropOffTargetFinder);
            }

            DebugService.LogError($"Could not initialize harvester {nameof(TargetFinderAttributes)} {nameof(TargetType)}: {targetType}");
            return typeof(TargetFinderBase);
        }

        #endregion
    }

    #endregion

    public sealed class ResourceNodeComponentAttachedEvent : ExternalEvent<ResourceNodeComponentAttachedEvent>, IComponentAttachedEvent<Sim>
    {
        #region Attributes

        public Entity<Sim> AttachedToEntity             { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        #endregion

        #region Setup

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceNodeComponentAttachedEvent GetEvent(Entity<Sim> entity)
        {
            ResourceNodeComponentAttachedEvent retEvent = ObjectPool<ResourceNodeComponentAttachedEvent>.Reserve();

            retEvent.AttachedToEntity = entity;

            return retEvent;
        }

        #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() => ObjectPool<ResourceNodeComponentAttachedEvent>.Release(this);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ResourceNodeComponentAttachedEvent Clone() => GetEvent(AttachedToEntity);
        #endif

        #endregion
    }
    public sealed class StartHarvestingRequestEvent : SynchronousEvent<StartHarvestingRequestEvent>
    {
        #region Attributes

        public Entity<Sim> HarvesterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> ResourceNode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        #endregion

        #region Setup

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StartHarvestingRequestEvent GetEvent(Entity<Sim> harvester, Entity<Sim> resourceNode)
        {
            StartHarvestingRequestEvent retEvent = ObjectPool<StartHarvestingRequestEvent>.Reserve();

            retEvent.HarvesterEntity = harvester;
            retEvent.ResourceNode = resourceNode;

            return retEvent;
        }

        #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() => ObjectPool<StartHarvestingRequestEvent>.Release(this);
        #endif
        #endregion
    }

    public sealed class ReturnCargoRequestEvent : SynchronousEvent<ReturnCargoRequestEvent>
    {
        #region Attributes

        public Entity<Sim> HarvesterEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> DropOff { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        #endregion

        #region Setup

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ReturnCargoRequestEvent GetEvent(Entity<Sim> harvester, Entity<Sim> dropOff)
        {
            ReturnCargoRequestEvent retEvent = ObjectPool<ReturnCargoRequestEvent>.Reserve();

            retEvent.HarvesterEntity = harvester;
            retEvent.DropOff = dropOff;

            return retEvent;
        }

        #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() => ObjectPool<ReturnCargoRequestEvent>.Release(this);
        #endif
        #endregion
    }

    public sealed class HarvestProcessor : SimProcessorBase, IUse<ReporterService>, IUse<RTSGameMap>
    {
        #region Static Fields

        private static readonly Name sHarvesterComponentLabel = new Name("HarvestCycleComponent");
        private static readonly Name sHarvesterEntityLabel = new Name("HarvestCycleEntity");

        #endregion

        #region Fields

        private ReporterService mReporterService;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessHarvestDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mHandleQueuedHarvesters;
        private readonly Action<HarvestStatePayload, Entity<Sim>> mSetToMoveAction;
        private readonly Action<Entity<Sim>> mUnloadHarvesterFromNodeAction;
        private readonly Action<Entity<Sim>, GoalResult> mHandleGoalExit;
        private readonly Action<Entity<Sim>, HarvesterTriggerEventID, InventoryAttributes> mTriggerEventResponse;
        private readonly Action<Entity<Sim>, Entity<Sim>> mUpdateHarvesterCurrentNodeAction;

        private HarvestReporter mHarvestReporter;

        private Real mDeltaTime;
        
        private GridRect mGridRect;
        private PathfindingGridLayer mPathfindingGridLayer;

        private IEventBroadcaster mEventBroadcaster;
        private SimRequirementValidator mSimValidator;

        #endregion

        #region ECS Lifecycle

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            mSimValidator = SimServices.Get<SimRequirementValidator>();
            mEventBroadcaster = SimServices.Get<IEventBroadcaster>();
            SimServices.Get<EntityLifetimeService>();

            SimServices.BindAll(this);

            // Processing
            entityProcess.InitializeComponentSparseSet(default(HarvesterSimComponent));

            // Infrastructure components
            ObjectPool<HarvesterSimComponent>.CommitPreReserve();

            // Initial subscription state
            entityProcess.Subscribe<CommanderCreatedEvent<Sim>>();
            
            // Event subscriptions
            entityProcess
                .Subscribe<StartHarvestingRequestEvent>()
                .Subscribe<ReturnCargoRequestEvent>()
                .Subscribe<DropOffComponentAttachedEvent>()
                .Subscribe<ResourceNodeComponentAttachedEvent>()
                .Subscribe<HostWithOccupantsDestroyedEvent>()
                .Subscribe<EntityLifetimeStageEvent<Sim>>()
                .Subscribe<CommanderOwnershipChangedEvent<Sim>>()
                .Subscribe<StopHarvestCycleEvent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster.UnSubscribeAll(this);

            SimServices.Unbind<ReporterService>();
            SimServices.Unbind<RTSGameMap>();
            SimServices.Unbind<SimRequirementValidator>(this);
        }
        #endregion

        #region Harvesting Logic

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            mDeltaTime = TimeService.SimDeltaTime;

            entityProcess.ProcessAll(mProcessHarvestDelegate, consistencyRecord);
            entityProcess.LeaseQueue(mHandleQueuedHarvesters, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleQueuedHarvesters(Entity<Sim> resourceNode, IConsistencyRecord consistencyRecord)
        {
            var harvesterComponent = consistencyRecord.Entities.GetComponent<HarvesterSimComponent>(sHarvesterComponentLabel);
            var harvesterEntity = consistencyRecord.Entities.GetEntity(sHarvesterEntityLabel);

            bool isCorrectNode;
            if (harvesterComponent.CurrentResourceNode.IsAlive() && harvesterComponent.CurrentResourceNode.Equals(consistencyRecord.Source))
            {
                isCorrectNode = true;
            }
            else
            {
                isCorrectNode = harvesterEntity.TryTransitionState(HarvestingHarvestState.Create(), 
                    new HarvestStatePayload(consistencyRecord.Source, harvesterEntity, harvesterComponent, mDeltaTime));

                if (isCorrectNode)
                    TriggerEventResponse(harvesterEntity, HarvesterTriggerEventID.QueueUpToAnotherNode, harvesterComponent.CurrentCargoType);
            }

            if (isCorrectNode)
            {
                HarvestStateBase harvestState = harvesterComponent.CurrentState;

                HarvestStatePayload harvestStatePayload = new HarvestStatePayload(resourceNode, harvesterEntity, harvesterComponent, mDeltaTime);
                harvestState.Enter(harvestStatePayload);

                UpdateHarvesterCurrentNode(consistencyRecord.Source, resourceNode);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessHarvest(Entity<Sim> harvester, IConsistencyRecord consistencyRecord)
        {
            HarvesterSimComponent harvesterComponent = consistencyRecord.Entities.GetComponent<HarvesterSimComponent>(sHarvesterComponentLabel);
            harvesterComponent.ElapsedTime += mDeltaTime;

            HarvestStatePayload harvestStatePayload = new HarvestStatePayload(harvesterComponent.CurrentResourceNode,
                consistencyRecord.Source, harvesterComponent, mDeltaTime);

            harvesterComponent.CurrentState.OnTickState(harvestStatePayload);

            if (harvesterComponent.IsHarvestingNode)
                mHarvestReporter.ReportJob(consistencyRecord.Source, harvesterComponent.Attributes.HarvestingInterval);
            else
                mHarvestReporter.ReportJob(consistencyRecord.Source, harvesterComponent.Attributes.MovementInterval);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TransitionState(HarvesterSimComponent harvesterComponent, HarvestStateBase newState, HarvestStatePayload payload)
        {
            if (harvesterComponent.CurrentState.GetType() == newState.GetType())
                return true;

            bool enterResult = newState.Enter(payload);
            if (!enterResult)
                return false;

            harvesterComponent.CurrentState.Exit(payload);

            harvesterComponent.CurrentState = newState;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetToMove(HarvestStatePayload payload, Entity<Sim> targetEntity)
        {
            payload.HarvesterComponent.HasGoal = true;
            
            Store<Sim> store = targetEntity.As<Store<Sim>>();
            Store.StoreMedium medium = store.Medium;

            if (medium == Store.StoreMedium.Fluid)
            {
                MovementHelper.SetMoveTarget(payload.Harvester, targetEntity.As<INavigateable>(), onGoalExit: mHandleGoalExit);
                return;
            }
            
            Real thickness = medium == Store.StoreMedium.Solid ? Real.Three : Real.Two;
            Position<Sim> targetEntityPosition = targetEntity.GetPosition();

            MovementHelper.SetMoveTarget(payload.Harvester, MovementTarget<Sim>.GetMoveTarget(targetEntityPosition.X, targetEntityPosition.Z,
                thickness, thickness, GoalRadiusMode.OutsideOTBounds,
                layerGridBuffer: Buffer<PathfindingGridLayer>.None), onGoalExit: mHandleGoalExit);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadHarvesterIntoNode(Entity<Sim> harvester, Entity<Sim> resourceNode)
        {
            Debug.Assert(!harvester.GetIfHost().TryGetAsserted(out SpatialHost<Sim> _), 
                $"{nameof(harvester)} is already loaded into a node {harvester.GetIfHost().Get<SpatialHost<Sim>>().Host}");

            Position<Sim> harvesterPosition = harvester.GetPosition();
            Rotation<Sim> harvesterRotation = harvester.GetRotation();
            Scale<Sim> harvesterScale = harvester.GetScale();
            TeamBinding<Sim> harvesterTeam = harvester.GetTeam();
            
            resourceNode.AddChildEntity(harvester, harvesterPosition, harvesterRotation, harvesterScale, teamBinding: harvesterTeam);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnloadHarvesterFromNode(Entity<Sim> harvester)
        {
            bool hasHost = harvester.GetIfHost().TryGetAsserted(out SpatialHost<Sim> simHost);

            if (!hasHost)
                return;

            Entity<Sim> occupant = simHost.Host.GetIfOccupant();
            
            occupant.RemoveChildEntityHover(harvester, Real.One, Position<Sim>.ZeroMeters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleGoalExit(Entity<Sim> harvester, GoalResult goalResult)
        {
            switch (goalResult)
            {
                case GoalResult.Success:
                case GoalResult.Repath: break;

                case GoalResult.Failure:
                case GoalResult.NoPath:
                {
                    TriggerEventResponse(harvester, HarvesterTriggerEventID.GoalExitUnsuccessfulFailureNoPath, 
                        harvester.As<HarvesterSimComponent>().CurrentCargoType);
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerEventResponse(Entity<Sim> harvester, HarvesterTriggerEventID eventID, InventoryAttributes inventory)
        {
            HarvesterSimComponent harvesterComponent = harvester.As<HarvesterSimComponent>();
            HarvestStateBase currentState = harvesterComponent.CurrentState;

            currentState.GetCustomEventResponse(new HarvesterTriggerEventPayload(eventID, inventory, harvester, mDeltaTime));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateHarvesterCurrentNode(Entity<Sim> harvester, Entity<Sim> newNode)
        {
            ResourceNodeComponent<Sim> oldNodeComponent = harvester.As<HarvesterSimComponent>().CurrentResourceNode.As<ResourceNodeComponent<Sim>>();

            if (oldNodeComponent != null)
            {
                bool exited = oldNodeComponent.ExitHarvester(harvester);
                Debug.Assert(exited, "The harvester is not registered in the old node.");
            }

            ResourceNodeComponent<Sim> inAnotherNode = newNode.As<ResourceNodeComponent<Sim>>()
                              ?? newNode.As<ChildProxy<Sim>>()?.Map.As<ResourceNodeComponent<Sim>>();

            bool entered = inAnotherNode.EnterHarvester(harvester);
            Debug.Assert(entered, "The harvester was already registered in the given new node.");
            
            harvester.As<HarvesterSimComponent>().CurrentResourceNode = newNode;

            InventoryAttributes cargoType = harvester.As<HarvesterSimComponent>().CurrentCargoType;
            TriggerEventResponse(harvester, HarvesterTriggerEventID.QueueUpToAnotherNode, cargoType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDestroyedEntity(Entity<Sim> entity)
        {
            ResourceNodeComponent<Sim> resourceNodeComponent = entity.As<ResourceNodeComponent<Sim>>();
            if (resourceNodeComponent == null)
                return;

            foreach (Entity<Sim> harvester in resourceNodeComponent.Harvesters)
            {
                HarvestingHarvestState harvestingState = HarvestingHarvestState.Create();
                bool transitionResult = harvester.TryTransitionState(harvestingState, new HarvestStatePayload(entity, harvester,
                        harvester.As<HarvesterSimComponent>(), mDeltaTime));

                Debug.Assert(transitionResult, "Transit state result to HarvestingState should always return true");
                TriggerEventResponse(harvester, HarvesterTriggerEventID.QueueUpToAnotherNode, harvester.As<HarvesterSimComponent>().CurrentCargoType);
            }
        }
        #endregion

        #region EventHandlers

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartHarvestingRequestEventHandler(StartHarvestingRequestEvent ev)
        {
            HarvestStatePayload payload = new HarvestStatePayload(ev.ResourceNode,
                ev.HarvesterEntity, ev.HarvesterEntity.As<HarvesterSimComponent>(), mDeltaTime);
            
            SetToMove(payload, ev.ResourceNode);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReturnCargoRequestEventHandler(ReturnCargoRequestEvent ev)
        {
            if (ev.HarvesterEntity.As<HarvesterSimComponent>().ResourceNodeTypeIsDirty)
                SetToMove(new HarvestStatePayload(ev.HarvesterEntity, ev.HarvesterEntity, ev.HarvesterEntity.As<HarvesterSimComponent>(), mDeltaTime), ev.DropOff);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderCreatedEventHandler(CommanderCreatedEvent<Sim> ev)
        {
            HarvesterSimComponent harvesterComponent = ev.Entity.As<HarvesterSimComponent>();
            if (harvesterComponent == null)
                return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DropOffComponentAttachedEventHandler(DropOffComponentAttachedEvent ev)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResourceNodeComponentAttachedEventHandler(ResourceNodeComponentAttachedEvent ev)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HostWithOccupantsDestroyedEventHandler(HostWithOccupantsDestroyedEvent ev)
        {
            Debug.Assert(ev.Entity.HasHost() == false);

            HandleDestroyedEntity(ev.Entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            HarvesterSimComponent harvesterComponent = ev.Entity.As<HarvesterSimComponent>();
            if (harvesterComponent == null)
                return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StopHarvestCycleEventHandler(StopHarvestCycleEvent ev)
        {
            Entity<Sim> harvestCycleEntity = ev.HarvesterEntity;
            harvestCycleEntity.Destroy();

            HarvestStatePayload harvestStatePayload = new HarvestStatePayload(harvestCycleEntity.As<HarvesterSimComponent>().CurrentResourceNode,
                harvestCycleEntity, harvestCycleEntity.As<HarvesterSimComponent>(), mDeltaTime);
            harvestCycleEntity.As<HarvesterSimComponent>().CurrentState.Exit(harvestStatePayload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderOwnershipChangedEventHandler(CommanderOwnershipChangedEvent<Sim> ev)
        {
        }
        #endregion

        #region Service Binding

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Bind(ReporterService service)
        {
            mReporterService = service;

            mHarvestReporter = service.GetReporter<HarvestReporter>();
            mHarvestReporter.Configure(sHarvesterComponentLabel, mProcessHarvestDelegate, sHarvesterEntityLabel, consistencyLevel: ConsistencyLevel.Required);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Unbind(ReporterService service)
        {
            service.ReleaseReporter(mHarvestReporter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            var gridLayers = service.DynamicMapSchema.GridLayers;
            int layerCount = gridLayers.Count;

            for (int i = 0; i < layerCount; i++)
            {
                PathfindingGridLayer pathfindingGridLayer = gridLayers[i] as PathfindingGridLayer;
                if (pathfindingGridLayer == null)
                    continue;

                if (!pathfindingGridLayer.Layer.IsStatic)
                {
                    mPathfindingGridLayer = pathfindingGridLayer;
                    mGridRect = pathfindingGridLayer.GetValidGridRect();
                    break;
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mGridRect = GridRect.None;
            mPathfindingGridLayer = null;
        }
        #endregion
    }
}
