using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Map;
using Carbon.Core.Pooling;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TargetingStateMachineProcessor : SimProcessorBase, IUse<PoolConfigProvider>, IUse<GameAttributes>, IUse<RequirementValidator<Sim>>, IUse<RTSGameMap>
    {
        #region Fields

        private static readonly Name sCurrentStateLabel = new Name("CurrentState");
        private static readonly Name sAttackTargetCandidateLabel = new Name("AttackTargetCandidate");
        private static readonly Name sAttackTargetCandidateInRangeLabel = new Name("AttackTargetCandidateInRange");
        private static readonly Name sMoveTargetCandidateLabel = new Name("MoveTargetCandidate");

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private PoolManager mTargetingStatePools;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTargetingStateMachineDelegate;
        private PoolConfigProvider mPoolConfigProvider;
        private GameAttributes mGameAttributes;
        private RequirementValidator<Sim> mRequirementValidator;
        private RTSGameMap mGameMap;

        #endregion Fields

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetingStateMachineProcessor()
        {
            mProcessTargetingStateMachineDelegate = this.ProcessTargetingStateMachine;
        }

        #region IUse<PoolConfigProvider> Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolConfigProvider>.Bind(PoolConfigProvider service)
        {
            mPoolConfigProvider = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolConfigProvider>.Unbind(PoolConfigProvider service)
        {
            mPoolConfigProvider = null;
        }

        #endregion

        #region IUse Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service)
        {
            mRequirementValidator = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service)
        {
            mRequirementValidator = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            mGameMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            mGameMap = null;
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            
            base.OnInitialize(entityProcess);

            // The state machines come from the component pools, the pooled targeting states from
            // the processor's own pools: the states that target from a collection are made as the
            // requests need them, and no targets is one shared state.
            TargetingStateMachine.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            mTargetingStatePools = new PoolManager(mPoolConfigProvider?.GetConfigFromCurrentState());
            PoolConfigProvider.AddComponentPoolIfNeeded(mTargetingStatePools, typeof(TargetFromCollectionTargetingState));
            PoolConfigProvider.AddStaticPoolIfNeeded(mTargetingStatePools, typeof(NoTargetsTargetingState));
            PooledTargetingStateBase<TargetFromCollectionTargetingState>.InitializePooledState(mTargetingStatePools);
            PooledTargetingStateBase<SingleTargetTargetingState>.InitializePooledState(mTargetingStatePools);

            // The target filters read the game's vitals, requirements and map.
            TargetHelper<Sim>.Initialize(mGameAttributes, mRequirementValidator,
                mGameMap?.GroundPathfindingGridLayer, mGameMap?.GridRect);

            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(this.OnEntityLifetimeStageEvent);
            entityProcess.AddHandler<TargetingStateRequestEvent>(this.OnTargetingStateRequestEvent);
            entityProcess.AddHandler<TargetCandidatesChangeRequestEvent>(this.OnTargetCandidatesChangeRequestEvent);
            entityProcess.AddHandler<TargetingStateMachineRemovalRequestEvent>(this.OnTargetingStateMachineRemovalRequestEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(this.OnEntityLifetimeStageEvent);
            entityProcess.RemoveHandler<TargetingStateRequestEvent>(this.OnTargetingStateRequestEvent);
            entityProcess.RemoveHandler<TargetCandidatesChangeRequestEvent>(this.OnTargetCandidatesChangeRequestEvent);
            entityProcess.RemoveHandler<TargetingStateMachineRemovalRequestEvent>(this.OnTargetingStateMachineRemovalRequestEvent);
            
            this.mTargetingStatePools.Dispose();
            
            mTargetingStatePools = null;
            mEntityProcess = null;
            TargetHelper<Sim>.Shutdown();
            
            base.OnShutdown(entityProcess);
            mPoolConfigProvider = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The entities are listed first: a tick may make or remove entities.
            var entities = new Collection<Entity<Sim>>();
            foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query().HasAll<TargetingStateMachine>())
            {
                entities.Add(entity);
            }

            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].IsAlive)
                {
                    mProcessTargetingStateMachineDelegate(entities[i], consistencyRecord);
                }
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTargetingStateMachine(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            TargetingStateMachine targetingSM = entity.GetComponent<TargetingStateMachine>();
            if (targetingSM.CurrentState == null)
            {
                return;
            }

            ScopeBasedProfiler<SimProfilerCategory> profiler = mProfiler;
            
#if CARBON_PROFILER
            profiler.Log(sCurrentStateLabel, targetingSM.CurrentState.GetType());
            if (targetingSM.Candidates.AttackTarget.TargetIsValid)
            {
                profiler.Log(sAttackTargetCandidateLabel, targetingSM.Candidates.AttackTarget);
                profiler.Log(sAttackTargetCandidateInRangeLabel, targetingSM.Candidates.AttackTargetInRange);
                profiler.Log(sMoveTargetCandidateLabel, targetingSM.Candidates.MoveTarget);
            }

            profiler.Start(SimProfilerCategory.TargetingSM_Tick);
#endif
	        
            TargetingStateMachinePayload payload = new TargetingStateMachinePayload(targetingSM, profiler, mEntityProcess.EntitySystem);
            TargetCandidates targetCandidates = targetingSM.CurrentState.Tick(entity, payload);
            SetTargetCandidates(entity, targetingSM, targetCandidates, mEntityProcess);
            
#if CARBON_PROFILER
            profiler.Log(sCurrentStateLabel, targetingSM.CurrentState.GetType());
            profiler.Log(sAttackTargetCandidateLabel, targetingSM.Candidates.AttackTarget);
            profiler.Log(sAttackTargetCandidateInRangeLabel, targetingSM.Candidates.AttackTargetInRange);
            profiler.Log(sMoveTargetCandidateLabel, targetingSM.Candidates.MoveTarget);

            profiler.Stop(SimProfilerCategory.TargetingSM_Tick);
#endif
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TargetCandidates TransitionTo(Entity<Sim> entity, TargetingStateMachine targetingSM, TargetingStateMachinePayload payload, TargetingStateBase newTargetingState)
        {
            targetingSM.CurrentState?.Exit(entity, payload);
            // A pooled state that is left goes back to its pool.
            if (targetingSM.CurrentState != newTargetingState && targetingSM.CurrentState is IReleasable releasable)
            {
                releasable.Release();
            }
            targetingSM.CurrentState = newTargetingState;
            return newTargetingState.Enter(entity, payload);
        }

        /// <summary>
        /// The entity's targeting state machine switches to the requested state, whose first
        /// candidates are posted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTargetingStateRequestEvent(TargetingStateRequestEvent ev)
        {
            Entity<Sim> entity = ev.ReceiverEntity;
            if (!entity.IsAlive || !entity.TryGetComponent<TargetingStateMachine>(out TargetingStateMachine targetingSM) || ev.RequestedTargetingState == null)
            {
                return;
            }

            ScopeBasedProfiler<SimProfilerCategory> profiler = mProfiler;
            TargetingStateMachinePayload payload = new TargetingStateMachinePayload(targetingSM, profiler, mEntityProcess.EntitySystem);
            TargetingStateBase newState = ev.RequestedTargetingState;

#if CARBON_PROFILER
            profiler.Start(SimProfilerCategory.TargetingSM_ChangeTargetingState);
#endif
            TargetCandidates targetCandidates = TransitionTo(entity, targetingSM, payload, newState);
            SetTargetCandidates(entity, targetingSM, targetCandidates, mEntityProcess);
            
#if CARBON_PROFILER
            profiler.Stop(SimProfilerCategory.TargetingSM_ChangeTargetingState);
#endif
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.UpdatedEntity;
            switch (ev.NewStage)
            {
                case EntityLifetimeStage.Instantiation:
                {
                    if (entity.TryGetComponent<TargetingStateMachine>(out TargetingStateMachine targetingSM))
                    {
                        targetingSM.CurrentState = TargetingStateMachineProcessor.GetInitialState(entity, targetingSM);
                        TargetingStateMachineProcessor.SetTargetCandidates(entity, targetingSM,
                            TargetCandidates.None, mEntityProcess);
                    }
                    
                    return;
                }
                case EntityLifetimeStage.Shutdown:
                {
                    if (entity.TryGetComponent<TargetingStateMachine>(out TargetingStateMachine targetingSM))
                    {
                        this.ShutdownTargetingStateMachineComponent(entity, targetingSM, true);
                    }
                    
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTargetingStateMachineRemovalRequestEvent(TargetingStateMachineRemovalRequestEvent ev)
        {
            Entity<Sim> entity = ev.TargetingEntity;
            
            TargetingStateMachine targetingSM = entity.GetComponent<TargetingStateMachine>();
            this.ShutdownTargetingStateMachineComponent(entity, targetingSM, false);
            
            entity.DetachComponent<TargetingStateMachine>();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTargetCandidatesChangeRequestEvent(TargetCandidatesChangeRequestEvent ev)
        {
            TargetingStateMachine targetingSM = ev.TargetingEntity.GetComponent<TargetingStateMachine>();
            if (targetingSM == null)
            {
                return;
            }

            SetTargetCandidates(ev.TargetingEntity, targetingSM, ev.RequestedTargetCandidates, mEntityProcess);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetTargetCandidates(Entity<Sim> targetingEntity, TargetingStateMachine targetingSM, TargetCandidates targetCandidates, IEventBroadcaster eventBroadcaster, bool broadcastChanges = true)
        {
            if (!broadcastChanges || eventBroadcaster == null)
            {
                targetingSM.Candidates = targetCandidates;
                return;
            }
            
            broadcastChanges = false;
            if (!targetingSM.Candidates.AttackTarget.Equals(targetCandidates.AttackTarget))
            {
                broadcastChanges = true;
            }

            if (targetingSM.Candidates.AttackTargetInRange != targetCandidates.AttackTargetInRange)
            {
                broadcastChanges = true;
            }

            targetingSM.Candidates = targetCandidates;

            if (broadcastChanges)
            {
                eventBroadcaster.Post(
                    TargetCandidatesChangedEvent.GetEvent(targetingEntity, targetingSM.Candidates));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TargetingStateBase GetInitialState(Entity<Sim> entity, TargetingStateMachine targetingSM)
        {
            // An entity starts idle.
            return GetIdleTargetingState(targetingSM);
        }
        
        /// <summary>
        /// The overriding idle state, else the one the targeting behaviour names for an idle
        /// entity, else no targets.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateBase GetIdleTargetingState(TargetingStateMachine targetingSM)
        {
            if (targetingSM.OverriddenIdleTargetingState != null)
            {
                return targetingSM.OverriddenIdleTargetingState;
            }

            TargetingStateProvider idleTargetingStateProvider = targetingSM.Attributes?.TargetingBehaviour?.Resolved?.IdleTargetingState?.Resolved;
            return idleTargetingStateProvider?.GetTargetingState() ?? NoTargetsTargetingState.Instance;
        }

        /// <summary>
        /// The state the targeting behaviour names for a moving entity; none when it names none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateBase GetMovingTargetingState(TargetingAttributes targetingAttributes)
        {
            TargetingStateProvider movingTargetingStateProvider = targetingAttributes?.TargetingBehaviour?.Resolved?.MovingTargetingState?.Resolved;
            return movingTargetingStateProvider?.GetTargetingState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutdownTargetingStateMachineComponent(Entity<Sim> entity, TargetingStateMachine targetingSM, bool broadcastTargetCandidateChanges)
        {
            TransitionTo(entity, targetingSM, new TargetingStateMachinePayload(targetingSM, mProfiler, mEntityProcess.EntitySystem), GetIdleTargetingState(targetingSM));
            SetTargetCandidates(entity, targetingSM, TargetCandidates.None, 
                mEntityProcess, broadcastTargetCandidateChanges);
        }
        #endregion Methods
    }
}
