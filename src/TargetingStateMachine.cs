using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Fsm;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled synchronous event that asks the targeting state machine of ReceiverEntity to switch
    /// to RequestedTargetingState.
    /// </summary>
    public class TargetingStateRequestEvent : SynchronousEvent<TargetingStateRequestEvent>
    {
        #region Properties
        
        public Entity<Sim> ReceiverEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public TargetingStateBase RequestedTargetingState 
        { 
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }
        
        #endregion Properties
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateRequestEvent GetEvent(
            Entity<Sim> receiverEntity, 
            TargetingStateBase newTargetingState)
        {
            TargetingStateRequestEvent ev = Reserve();
            
            ev.ReceiverEntity = receiverEntity;
            ev.RequestedTargetingState = newTargetingState;
            
            return ev;
        }
        
        /// <summary>
        /// Nothing is cleared on release; each GetEvent call overwrites both properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            
        }
    }
    
    public static class TargetingInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TargetingStateMachine AttachTargetingStateMachineComponent(
            Entity<Sim> entity,
            TargetingAttributes targetingAttributes,
            TargetingStateBase initialState,
            IEventBroadcaster eventBroadcaster,
            ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            // The copy keeps later changes to the caller's attributes from affecting the value
            // read below.
            TargetingAttributes copy = new TargetingAttributes();
            copy.Copy(targetingAttributes);
            
            ScopeBasedProfiler<SimProfilerCategory> scopedProfiler = entity.ChangeSet.EntityManager.EntityContext.SimGame.ScopeBasedProfiler;
            TargetingStateMachine targetingStateMachine = entity.AttachNewComponent<TargetingStateMachine>(initialState, eventBroadcaster, scopedProfiler);

            // One candidate slot per action when attacking with multiple weapons, otherwise one;
            // e.g. 3 actions give capacity 3.
            int expectedReactions = copy.AttacksWithMultipleWeapons ? copy.AttackerStateAttributes.Actions.Count : 1;
            Collection<Target<Sim>> currentTargetCandidates =
                Collection<Target<Sim>>.Create(expectedReactions);
			
            targetingStateMachine.CurrentTargetCandidates = currentTargetCandidates;
            
            return targetingStateMachine;
        }
    }
}
