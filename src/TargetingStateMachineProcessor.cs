using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Fsm;
using Carbon.Core.Logging;
using Carbon.Core.Pooling;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Services;
using Carbon.Service;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TargetingStateMachineProcessor : SimProcessorBase, IUse<PoolConfigProvider>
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

        #endregion Fields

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

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            
            base.OnInitialize(entityProcess);

            mTargetingStatePools = new PoolManager();
            mTargetingStatePools.Initialize(true);
            mTargetingStatePools.RegisterFactory<TargetFromCollectionTargetingState>(
                poolFactory => { poolFactory.ScheduleAllocator(ThreadId.Sim, (ushort) 5, 5, 50); }, 2);
            mTargetingStatePools.RegisterFactory<NoTargetsTargetingState>(
                poolFactory => { poolFactory.ForbidAllocation(); }, 2);

            mTargetingStatePools.CreateAndAssignFactories(mPoolConfigProvider.GetConfigFromCurrentState());
            
            GlobalEvents globalEvents = this.SimGame.GlobalEvents;
            globalEvents.TargetingStateRequest.Subscribe(this.OnTargetingStateRequestEvent);

            EntityLifetimePolicy<Sim> policy = entityProcess.EntityManager.EntityLifetimePolicy;
            policy.Register(Lifetime.SpawnedOrInitial, this);
            policy.Register(Lifetime.CleanedUpOrRestored, this);
            policy.Register(Lifetime.Destroying, this);
            policy.Register(Lifetime.PreDestroying, this);
            
            IEventBroadcaster broadcaster = this.SimGame.SimContext.Manager.GlobalEventBroadcaster;
            broadcaster.Subscribe<TargetCandidatesChangeRequestEvent>(this.OnTargetCandidatesChangeRequestEvent);
            broadcaster.Subscribe<TargetingStateMachineRemovalRequestEvent>(this
                .OnTargetingStateMachineRemovalRequestEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            GlobalEvents globalEvents = this.SimGame.GlobalEvents;
            
            globalEvents.TargetingStateRequest.UnsubscribeAll(this);

            IEventBroadcaster broadcaster = this.SimGame.SimContext.Manager.GlobalEventBroadcaster;
            broadcaster.UnsubscribeAll(this);
            
            this.mTargetingStatePools.ShutdownPools();
            
            mTargetingStatePools = null;
            mEntityProcess = null;
            
            base.OnShutdown(entityProcess);
            mPoolConfigProvider = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            while (entityProcess.NextTargetingStateMachineEntity(out Entity<Sim> entity))
            {
                this.ProcessTargetingStateMachine(entity, consistencyRecord);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTargetingStateMachine(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            TargetingStateMachine targetingSM = entity.GetComponent<TargetingStateMachine>();
            ScopeBasedProfiler<SimProfilerCategory> profiler = mEntityProcess.Profiler;
            
#if CARBON_PROFILER
            profiler.Log(sCurrentStateLabel, targetingSM.CurrentState.GetType());
            if (!targetingSM.CurrentTargetCandidates.IsEmpty())
            {
                profiler.Log(sAttackTargetCandidateLabel, targetingSM.CurrentTargetCandidates[0]);
                profiler.Log(sAttackTargetCandidateInRangeLabel, targetingSM.AttackTargetCandidateInRange);
                profiler.Log(sMoveTargetCandidateLabel, targetingSM.CurrentTargetCandidates[targetingSM.CurrentTargetCandidates.Count -1]);
            }

            profiler.Start(SimProfilerCategory.TargetingSM_Tick);
#endif
	        
            TargetingStateMachinePayload payload = new TargetingStateMachinePayload(targetingSM, profiler);
            targetingSM.Tick(payload, out TargetCandidates targetCandidates);
            
#if CARBON_PROFILER
            profiler.Log(sCurrentStateLabel, targetingSM.CurrentState.GetType());
            profiler.Log(sAttackTargetCandidateLabel, targetingSM.CurrentTargetCandidates[0]);
            profiler.Log(sAttackTargetCandidateInRangeLabel, targetingSM.AttackTargetCandidateInRange);
            profiler.Log(sMoveTargetCandidateLabel, targetingSM.CurrentTargetCandidates[targetingSM.CurrentTargetCandidates.Count -1]);

            profiler.Stop(SimProfilerCategory.TargetingSM_Tick);
#endif
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TargetCandidates TransitionTo(Entity<Sim> entity, TargetingStateMachine targetingSM, TargetingStateBase newTargetingState)
        {
            return targetingSM.TransitionTo(entity, newTargetingState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTargetingStateRequestEvent(TargetingStateRequestEvent ev)
        {
            Entity<Sim> entity = ev.ReceiverEntity;
            
            TargetingStateMachine targetingSM = entity.GetComponent<TargetingStateMachine>();
            ScopeBasedProfiler<SimProfilerCategory> profiler = mEntityProcess.Profiler;
            TargetingStateMachinePayload payload = new TargetingStateMachinePayload(targetingSM, profiler);
            TargetingStateBase newState = ev.RequestedTargetingState;

#if CARBON_PROFILER
            profiler.Start(SimProfilerCategory.TargetingSM_ChangeTargetingState);
#endif
            if (!targetingSM.TransitionAllowed(newState))
            {
#if CARBON_PROFILER
                profiler.Stop(SimProfilerCategory.TargetingSM_ChangeTargetingState);
#endif
                return;
            }
	        
            targetingSM.TransitionTo(entity, payload, newState);
            
#if CARBON_PROFILER
            profiler.Stop(SimProfilerCategory.TargetingSM_ChangeTargetingState);
#endif
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            Entity<Sim> entity = ev.Receiver;
            switch (ev.Stage)
            {
                case Lifetime.SpawnedOrInitial:
                {
                    if (entity.TryGetComponent<TargetingStateMachine>(out TargetingStateMachine targetingSM))
                    {
                        ev.RegisterPostSpawnScopedDependency(targetingSM.TargetCandidates);
                        targetingSM.CurrentState = TargetingStateMachineProcessor.GetInitialState(entity, targetingSM);
                        TargetingStateMachineProcessor.SetTargetCandidates(entity, targetingSM,
                            TargetCandidates.None, this.SimGame.SimContext.Manager.GlobalEventBroadcaster);
                    }
                    
                    return;
                }
                case Lifetime.PreDestroying:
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
            Entity<Sim> entity = ev.ReceiverEntity;
            
            TargetingStateMachine targetingSM = entity.GetComponent<TargetingStateMachine>();
            this.ShutdownTargetingStateMachineComponent(entity, targetingSM, false);
            
            entity.DetachComponent<TargetingStateMachine>();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTargetCandidatesChangeRequestEvent(TargetCandidatesChangeRequestEvent ev)
        {
            TargetingStateMachine.TargetCandidates(ev.ReceiverEntity, ev.TargetCandidates);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetTargetCandidates(Entity<Sim> targetingEntity, TargetingStateMachine targetingSM, TargetCandidates targetCandidates, IEventBroadcaster eventBroadcaster, bool broadcastChanges = true)
        {
            if (!broadcastChanges)
            {
                TargetingStateMachine.TargetCandidates(targetingEntity, targetCandidates);
                return;
            }
            
            broadcastChanges = false;
            if (!targetingSM.CurrentTargetCandidates.SequenceEqual(targetCandidates.AttackTarget))
            {
                broadcastChanges = true;
            }

            if (targetingSM.AttackTargetCandidateInRange != targetCandidates.AttackTargetInRange)
            {
                broadcastChanges = true;
            }

            TargetingStateMachine.TargetCandidates(targetingEntity, targetCandidates);

            if (broadcastChanges)
            {
                eventBroadcaster.Broadcast(
                    TargetingStateMachine.TargetCandidatesChangedEvent.GetEvent(targetingEntity, targetingSM,
                        targetingSM.CurrentTargetCandidates));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TargetingStateBase GetInitialState(Entity<Sim> entity, TargetingStateMachine targetingSM)
        {
            UnitMovementController unitMovementController = entity.GetComponent<UnitMovementController>();
            StrategyElementComponent strategyElementComponent = entity.GetOrNull<StrategyElementComponent>();

            StrategyElement strategyElement = strategyElementComponent?.StrategyElement;
            if (unitMovementController != null && unitMovementController.HasActiveInstructions)
            {
                return targetingSM.MovingTargetingState;
            }
            else if( strategyElement != null &&
                     strategyElement.EnteredCombat &&
                     targetingSM.AutonomouslyAttackingTargetingState is var state && !state.IsNone)
            {
                return state;
            }
            else
            {
                return GetIdleTargetingState(targetingSM);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateBase GetIdleTargetingState(TargetingStateMachine targetingSM)
        {
            StrategyElementComponent strategyElementComponent = targetingSM.Entity.GetComponent<StrategyElementComponent>();
            StrategyElement strategyElement = strategyElementComponent?.StrategyElement;
            if( strategyElement != null &&
                strategyElement.EnteredCombat &&
                targetingSM.AutonomouslyAttackingTargetingState is var state && !state.IsNone)
            {
                return state;
            }
	        
            return targetingSM.IdleTargetingState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateBase GetMovingTargetingState(TargetingAttributes targetingAttributes)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutdownTargetingStateMachineComponent(Entity<Sim> entity, TargetingStateMachine targetingSM, bool broadcastTargetCandidateChanges)
        {
            ScopeBasedProfiler<SimProfilerCategory> profiler = mEntityProcess.Profiler;
            targetingSM.ChangeState(entity, new TargetingStateMachinePayload(targetingSM, profiler), TargetingStateMachine.NavigationSettingsContainer, targetingSM.IdleTargetingState);
            SetTargetCandidates(entity, targetingSM, TargetCandidates.None, 
                this.SimGame.SimContext.Manager.GlobalEventBroadcaster, broadcastTargetCandidateChanges);
        }
        #endregion Methods
    }
}
