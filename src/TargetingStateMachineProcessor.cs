using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TargetingStateMachineProcessor : SimProcessorBase
    {
        #region Fields

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        #endregion Fields

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            
            base.OnInitialize(entityProcess);

            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(this.OnEntityLifetimeStageEvent);
            entityProcess.AddHandler<TargetCandidatesChangeRequestEvent>(this.OnTargetCandidatesChangeRequestEvent);
            entityProcess.AddHandler<TargetingStateMachineRemovalRequestEvent>(this.OnTargetingStateMachineRemovalRequestEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(this.OnEntityLifetimeStageEvent);
            entityProcess.RemoveHandler<TargetCandidatesChangeRequestEvent>(this.OnTargetCandidatesChangeRequestEvent);
            entityProcess.RemoveHandler<TargetingStateMachineRemovalRequestEvent>(this.OnTargetingStateMachineRemovalRequestEvent);
            
            mEntityProcess = null;
            
            base.OnShutdown(entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query().HasAll<TargetingStateMachine>())
            {
                this.ProcessTargetingStateMachine(entity, consistencyRecord);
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

            TargetingStateMachinePayload payload = new TargetingStateMachinePayload(targetingSM, mProfiler);
            TargetCandidates targetCandidates = targetingSM.CurrentState.Tick(entity, payload);
            SetTargetCandidates(entity, targetingSM, targetCandidates, mEntityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TargetCandidates TransitionTo(Entity<Sim> entity, TargetingStateMachine targetingSM, TargetingStateMachinePayload payload, TargetingStateBase newTargetingState)
        {
            targetingSM.CurrentState?.Exit(entity, payload);
            targetingSM.CurrentState = newTargetingState;
            return newTargetingState.Enter(entity, payload);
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
            ev.TargetingEntity.GetComponent<TargetingStateMachine>().Candidates = ev.RequestedTargetCandidates;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetTargetCandidates(Entity<Sim> targetingEntity, TargetingStateMachine targetingSM, TargetCandidates targetCandidates, IEventBroadcaster eventBroadcaster, bool broadcastChanges = true)
        {
            if (!broadcastChanges)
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
            // This version has no movement or combat targeting states; an entity starts idle.
            return GetIdleTargetingState(targetingSM);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateBase GetIdleTargetingState(TargetingStateMachine targetingSM)
        {
            return targetingSM.OverriddenIdleTargetingState ?? NoTargetsTargetingState.Instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateBase GetMovingTargetingState(TargetingAttributes targetingAttributes)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutdownTargetingStateMachineComponent(Entity<Sim> entity, TargetingStateMachine targetingSM, bool broadcastTargetCandidateChanges)
        {
            TransitionTo(entity, targetingSM, new TargetingStateMachinePayload(targetingSM, mProfiler), GetIdleTargetingState(targetingSM));
            SetTargetCandidates(entity, targetingSM, TargetCandidates.None, 
                mEntityProcess, broadcastTargetCandidateChanges);
        }
        #endregion Methods
    }
}
