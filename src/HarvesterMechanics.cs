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
using LitJson;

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

        [PropertyMetadata(true, "Searching Range", "Harvester", "How far the harvester looks for a node; a search that finds none looks again twice as far")]
        public Real SearchingRange                              { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Resource Type Accepted", "Harvester", "The resource of the nodes the harvester looks for")]
        public InventoryAttributes ResourceTypeAccepted         { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Resource Requirements", "Harvester", "What a node must meet for the harvester to take it")]
        public RequirementBase ResourceRequirements             { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        #endregion

        #region Targets

        /// <summary>
        /// A harvester's own copy (its movement component's) keeps where it is headed: the target
        /// it ends at, the node it is at and the one it moves to now.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public Entity<Sim> FinalTarget                          { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public Entity<Sim> CurrentNode                          { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [JsonIgnore]
        [PropertyMetadata(false, "", "", "")]
        public Entity<Sim> MovementTarget                       { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Drops every target, and the requirements copied from the finder searched with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Invalidate()
        {
            FinalTarget = Entity<Sim>.Invalid;
            CurrentNode = Entity<Sim>.Invalid;
            MovementTarget = Entity<Sim>.Invalid;
            ResourceRequirements = null;
        }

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
                case HarvesterTargetType.ResourceNode:
                    return typeof(HarvesterTargetFinderAttributes);

                case HarvesterTargetType.DropOff:
                    return typeof(HarvesterTargetFinderAttributes);
            }

            Log.Error($"Could not initialize harvester {nameof(TargetFinderAttributesBase)} {nameof(TargetType)}: {targetType}");
            return typeof(TargetFinderAttributesBase);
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
            ResourceNodeComponentAttachedEvent retEvent = Reserve();

            retEvent.AttachedToEntity = entity;

            return retEvent;
        }

        #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { } // Release hands the event back to its pool.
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
            StartHarvestingRequestEvent retEvent = Reserve();

            retEvent.HarvesterEntity = harvester;
            retEvent.ResourceNode = resourceNode;

            return retEvent;
        }

        #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { } // Release hands the event back to its pool.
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
            ReturnCargoRequestEvent retEvent = Reserve();

            retEvent.HarvesterEntity = harvester;
            retEvent.DropOff = dropOff;

            return retEvent;
        }

        #if !(UNITY_EDITOR || UNITY_STANDALONE || UNITY_WEBGL) || UNITY_EDITOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased() { } // Release hands the event back to its pool.
        #endif
        #endregion
    }

    public sealed class HarvestProcessor : SimProcessorBase, IUse<ReporterService>, IUse<RTSGameMap>, IUse<RequirementValidator<Sim>>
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
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        private readonly Delegates.HarvestProcessorOrderExitingDelegate mOrderExitingDelegate = new Delegates.HarvestProcessorOrderExitingDelegate();

        #endregion

        #region Construction

        /// <summary>
        /// The delegates are made once, so a tick hands the states the same ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HarvestProcessor()
        {
            mProcessHarvestDelegate = ProcessHarvest;
            mHandleQueuedHarvesters = HandleQueuedHarvesters;
            mSetToMoveAction = SetToMove;
            mUnloadHarvesterFromNodeAction = UnloadHarvesterFromNode;
            mHandleGoalExit = HandleGoalExit;
            mTriggerEventResponse = TriggerEventResponse;
            mUpdateHarvesterCurrentNodeAction = UpdateHarvesterCurrentNode;
        }

        /// <summary>
        /// The payload of one harvester's tick: the harvester, its component and the processor's
        /// callbacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private HarvestStatePayload GetPayload(Entity<Sim> harvester, HarvesterSimComponent harvesterComponent)
        {
            return new HarvestStatePayload(harvester, harvesterComponent, mDeltaTime, mSetToMoveAction,
                mUnloadHarvesterFromNodeAction, mTriggerEventResponse, mUpdateHarvesterCurrentNodeAction);
        }

        #endregion

        #region ECS Lifecycle

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            mEventBroadcaster = entityProcess;
            mEntityProcess = entityProcess;

            HarvestTargetHelper.Initialize(mHarvestReporter, mSimValidator);

            // Processing
            HarvesterSimComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Infrastructure components
            ResourceNodeComponent<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            DropOffComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Initial subscription state
            entityProcess.AddHandler<CommanderCreatedEvent<Sim>>(CommanderCreatedEventHandler);
            
            // Event subscriptions
            entityProcess.AddHandler<StartHarvestingRequestEvent>(StartHarvestingRequestEventHandler);
            entityProcess.AddHandler<ReturnCargoRequestEvent>(ReturnCargoRequestEventHandler);
            entityProcess.AddHandler<DropOffComponentAttachedEvent>(DropOffComponentAttachedEventHandler);
            entityProcess.AddHandler<ResourceNodeComponentAttachedEvent>(ResourceNodeComponentAttachedEventHandler);
            entityProcess.AddHandler<HostWithOccupantsDestroyedEvent>(HostWithOccupantsDestroyedEventHandler);
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.AddHandler<CommanderOwnershipChangedEvent<Sim>>(CommanderOwnershipChangedEventHandler);
            entityProcess.AddHandler<StopHarvestCycleEvent>(StopHarvestCycleEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<CommanderCreatedEvent<Sim>>(CommanderCreatedEventHandler);
            entityProcess.RemoveHandler<StartHarvestingRequestEvent>(StartHarvestingRequestEventHandler);
            entityProcess.RemoveHandler<ReturnCargoRequestEvent>(ReturnCargoRequestEventHandler);
            entityProcess.RemoveHandler<DropOffComponentAttachedEvent>(DropOffComponentAttachedEventHandler);
            entityProcess.RemoveHandler<ResourceNodeComponentAttachedEvent>(ResourceNodeComponentAttachedEventHandler);
            entityProcess.RemoveHandler<HostWithOccupantsDestroyedEvent>(HostWithOccupantsDestroyedEventHandler);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.RemoveHandler<CommanderOwnershipChangedEvent<Sim>>(CommanderOwnershipChangedEventHandler);
            entityProcess.RemoveHandler<StopHarvestCycleEvent>(StopHarvestCycleEventHandler);

            HarvestTargetHelper.Shutdown();
        }
        #endregion

        #region Harvesting Logic

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;

            foreach (Entity<Sim> harvester in entityProcess.EntitySystem.Query().HasAll<HarvesterSimComponent>())
                mProcessHarvestDelegate(harvester, consistencyRecord);
            // A node leases its queue to one waiting harvester a tick.
            foreach (Entity<Sim> resourceNode in entityProcess.EntitySystem.Query().HasAll<ResourceNodeComponent<Sim>>())
                mHandleQueuedHarvesters(resourceNode, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleQueuedHarvesters(Entity<Sim> resourceNode, IConsistencyRecord consistencyRecord)
        {
            ResourceNodeComponent<Sim> queueNode = resourceNode.As<ResourceNodeComponent<Sim>>();
            if (queueNode.QueuedHarvesters.Count == 0)
                return;
            var harvesterEntity = queueNode.QueuedHarvesters[0];
            var harvesterComponent = harvesterEntity.As<HarvesterSimComponent>();

            bool isCorrectNode;
            if (harvesterComponent.CurrentResourceNode.IsAlive && harvesterComponent.CurrentResourceNode.Equals(resourceNode))
            {
                isCorrectNode = true;
            }
            else
            {
                isCorrectNode = harvesterEntity.TryTransitionState(HarvestingHarvestState.Create(), 
                    GetPayload(harvesterEntity, harvesterComponent));

                if (isCorrectNode)
                    TriggerEventResponse(harvesterEntity, HarvesterTriggerEventID.QueueUpToAnotherNode, harvesterComponent.CurrentCargoType);
            }

            if (isCorrectNode)
            {
                HarvestStateBase harvestState = harvesterComponent.CurrentState;

                HarvestStatePayload harvestStatePayload = GetPayload(harvesterEntity, harvesterComponent);
                harvestState.Enter(harvestStatePayload);

                UpdateHarvesterCurrentNode(harvesterEntity, resourceNode);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessHarvest(Entity<Sim> harvester, IConsistencyRecord consistencyRecord)
        {
            HarvesterSimComponent harvesterComponent = harvester.As<HarvesterSimComponent>();
            harvesterComponent.ElapsedTime += mDeltaTime;

            HarvestStatePayload harvestStatePayload = GetPayload(harvester, harvesterComponent);

            harvesterComponent.CurrentState.OnTickState(harvestStatePayload);

            if (harvesterComponent.IsHarvestingNode)
                mHarvestReporter.ReportJob(harvester, harvesterComponent.Attributes.HarvestDuration);
            else
                mHarvestReporter.ReportJob(harvester, harvesterComponent.Attributes.DropOffDuration);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TransitionState(HarvesterSimComponent harvesterComponent, HarvestStateBase newState, HarvestStatePayload payload)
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
            // A target that is gone gives the harvester nowhere to go.
            if (!targetEntity.IsValid)
            {
                return;
            }

            // The goals the harvester runs give way to the move.
            GoalsProcessor.ExitActiveGoalStack(payload.Harvester, mEntityProcess);
            payload.HarvesterComponent.HasGoal = true;
            
            // The harvester goes within its reach of the target (its node or its drop-off).
            Real thickness = payload.Component.Attributes.MinInteractionDistance;
            GoalsProcessor.AddGoal(payload.Harvester, GetInRangeGoal.ReserveWithRange(Target<Sim>.Create(targetEntity), Real.Zero,
                thickness, onExitingCallback: mHandleGoalExit));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadHarvesterIntoNode(Entity<Sim> harvester, Entity<Sim> resourceNode)
        {
            Debug.Assert(!resourceNode.As<ResourceNodeComponent<Sim>>().AssignedHarvesters.Contains(harvester), 
                $"{nameof(harvester)} is already loaded into a node {resourceNode}");

            resourceNode.As<ResourceNodeComponent<Sim>>().EnterHarvester(harvester);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnloadHarvesterFromNode(Entity<Sim> harvester)
        {
            ResourceNodeComponent<Sim> simHost = harvester.As<HarvesterSimComponent>().CurrentResourceNode.As<ResourceNodeComponent<Sim>>();
            bool hasHost = simHost != null;

            if (!hasHost)
                return;

            simHost.ExitHarvester(harvester);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleGoalExit(Entity<Sim> harvester, GoalResult goalResult)
        {
            mOrderExitingDelegate.Execute(harvester, goalResult);

            switch (goalResult)
            {
                case GoalResult.Complete:
                case GoalResult.AutoExit: break;

                case GoalResult.Interrupted:
                case GoalResult.Exit:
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
            // A drop-off (or none) becomes the harvester's drop-off link; it harvests only nodes.
            if (!newNode.Has<ResourceNodeComponent<Sim>>())
            {
                harvester.As<HarvesterSimComponent>().CurrentDropOff = newNode;
                return;
            }

            ResourceNodeComponent<Sim> oldNodeComponent = harvester.As<HarvesterSimComponent>().CurrentResourceNode.As<ResourceNodeComponent<Sim>>();

            if (oldNodeComponent != null)
            {
                bool exited = oldNodeComponent.ExitHarvester(harvester);
                Debug.Assert(exited, "The harvester is not registered in the old node.");
            }

            ResourceNodeComponent<Sim> inAnotherNode = newNode.As<ResourceNodeComponent<Sim>>();

            bool entered = inAnotherNode.EnterHarvester(harvester);
            Debug.Assert(entered, "The harvester was already registered in the given new node.");
            
            harvester.As<HarvesterSimComponent>().CurrentResourceNode = newNode;
            mEventBroadcaster.Post(HarvesterCurrentNodeUpdatedEvent.GetEvent(harvester, newNode));

            InventoryAttributes cargoType = harvester.As<HarvesterSimComponent>().CurrentCargoType;
            TriggerEventResponse(harvester, HarvesterTriggerEventID.QueueUpToAnotherNode, cargoType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDestroyedEntity(Entity<Sim> entity)
        {
            ResourceNodeComponent<Sim> resourceNodeComponent = entity.As<ResourceNodeComponent<Sim>>();
            if (resourceNodeComponent == null)
                return;

            foreach (Entity<Sim> harvester in resourceNodeComponent.AssignedHarvesters)
            {
                HarvestingHarvestState harvestingState = HarvestingHarvestState.Create();
                bool transitionResult = harvester.TryTransitionState(harvestingState, GetPayload(harvester,
                        harvester.As<HarvesterSimComponent>()));

                Debug.Assert(transitionResult, "Transit state result to HarvestingState should always return true");
                TriggerEventResponse(harvester, HarvesterTriggerEventID.QueueUpToAnotherNode, harvester.As<HarvesterSimComponent>().CurrentCargoType);
            }
        }
        #endregion

        #region EventHandlers

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartHarvestingRequestEventHandler(StartHarvestingRequestEvent ev)
        {
            HarvestStatePayload payload = GetPayload(
                ev.HarvesterEntity, ev.HarvesterEntity.As<HarvesterSimComponent>());
            
            // The node becomes the harvester's node, and the harvester harvests it once there.
            UpdateHarvesterCurrentNode(ev.HarvesterEntity, ev.ResourceNode);
            ev.HarvesterEntity.TryTransitionState(HarvestingHarvestState.Create(), payload);
            SetToMove(payload, ev.ResourceNode);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReturnCargoRequestEventHandler(ReturnCargoRequestEvent ev)
        {
            if (ev.HarvesterEntity.As<HarvesterSimComponent>().ResourceNodeTypeIsDirty)
                SetToMove(GetPayload(ev.HarvesterEntity, ev.HarvesterEntity.As<HarvesterSimComponent>()), ev.DropOff);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderCreatedEventHandler(CommanderCreatedEvent<Sim> ev)
        {
            // Every commander gets its list of drop-offs.
            mHarvestReporter.RegisterCommander(ev.CreatedEntityCommander);

            HarvesterSimComponent harvesterComponent = ev.CreatedEntityCommander.As<HarvesterSimComponent>();
            if (harvesterComponent == null)
                return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DropOffComponentAttachedEventHandler(DropOffComponentAttachedEvent ev)
        {
            // A drop-off serves its commander; one without a commander serves nobody.
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.AttachedToEntity);
            if (commander.IsValid)
                mHarvestReporter.AddDropOffEntity(commander, ev.AttachedToEntity, mEventBroadcaster);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResourceNodeComponentAttachedEventHandler(ResourceNodeComponentAttachedEvent ev)
        {
            mHarvestReporter.AddResourceNodeEntity(ev.AttachedToEntity, mEventBroadcaster);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HostWithOccupantsDestroyedEventHandler(HostWithOccupantsDestroyedEvent ev)
        {
            Debug.Assert(ev.HostEntity.Has<OccupantComponent<Sim>>() == false);

            HandleDestroyedEntity(ev.HostEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            HarvesterSimComponent harvesterComponent = ev.UpdatedEntity.As<HarvesterSimComponent>();
            if (harvesterComponent == null)
                return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StopHarvestCycleEventHandler(StopHarvestCycleEvent ev)
        {
            Entity<Sim> harvestCycleEntity = ev.HarvesterEntity;

            HarvestStatePayload harvestStatePayload = GetPayload(
                harvestCycleEntity, harvestCycleEntity.As<HarvesterSimComponent>());
            harvestCycleEntity.As<HarvesterSimComponent>().CurrentState.Exit(harvestStatePayload);
            // The cycle ends: the harvester stops harvesting where it is.
            harvestCycleEntity.As<HarvesterSimComponent>().CurrentState = IdleHarvestState.Create();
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

            mHarvestReporter = HarvestReporter.Create();
            service.AddReporter(mHarvestReporter);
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
            // The layer the harvesters walk on, which changes as buildings stand.
            PathfindingGridLayer pathfindingGridLayer = service.GroundPathfindingGridLayer;
            if (pathfindingGridLayer != null)
            {
                mPathfindingGridLayer = pathfindingGridLayer;
                mGridRect = pathfindingGridLayer.GridRect;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service)
        {
            mSimValidator = service as SimRequirementValidator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service)
        {
            mSimValidator = null;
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
