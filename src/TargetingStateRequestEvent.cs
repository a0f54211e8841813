/*
 * Carries a request to switch an entity's targeting state as a pooled synchronous event, and gives
 * new entities a targeting state machine. GetEvent reserves an instance and fills its receiver and
 * requested state. The initializer made by CreateInitializer resolves the blueprint's idle
 * targeting state, or falls back to the shared no-targets state. It then hands that state to
 * AttachTargetingStateMachineComponent, which adds the machine, enters the state and passes the
 * resulting candidates to the processor.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Asks that the receiver entity switch to the requested targeting state; GetEvent fills an
    /// instance taken from the event pool.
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
            // Both properties are written on every reservation, so a reused instance never leaves
            // GetEvent with an earlier request's values.
            TargetingStateRequestEvent ev = Reserve();
            
            ev.ReceiverEntity = receiverEntity;
            ev.RequestedTargetingState = newTargetingState;
            
            return ev;
        }
        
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
            // The state machine reads the attributes as given; they are game data and do not
            // change while the game runs.
            TargetingStateMachine targetingStateMachine = TargetingStateMachine.Reserve(targetingAttributes);
            // The component is added before the initial state is entered, so the machine is
            // already on the entity when Enter runs.
            entity.AddComponent(targetingStateMachine);

            // The initial state is entered at once, so the entity has its first candidates before
            // the targeting processor ticks it.
            targetingStateMachine.CurrentState = initialState;
            // With a null initial state the machine has no state, and no candidates are set here.
            if (initialState != null)
            {
                TargetCandidates currentTargetCandidates = initialState.Enter(entity, new TargetingStateMachinePayload(targetingStateMachine, profiler));
                // The last argument is true only when a broadcaster was given, so a null
                // broadcaster is also passed as the flag's false.
                TargetingStateMachineProcessor.SetTargetCandidates(entity, targetingStateMachine, currentTargetCandidates, eventBroadcaster, eventBroadcaster != null);
            }
            
            return targetingStateMachine;
        }

        /// <summary>
        /// An entity whose blueprint has targeting attributes gets its targeting state machine,
        /// starting in the attributes' idle targeting state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventBroadcaster)
        {
            return (entity, attributes, entityBlueprint) =>
            {
                TargetingAttributes targetingAttributes = (TargetingAttributes)attributes;
                // Any missing link in this chain yields a null provider rather than an exception.
                TargetingStateProvider idleTargetingStateProvider = targetingAttributes.TargetingBehaviour?.Resolved?.IdleTargetingState?.Resolved;
                TargetingStateBase initialState = idleTargetingStateProvider != null ? idleTargetingStateProvider.GetTargetingState() : NoTargetsTargetingState.Instance;
                // No profiler is passed, so the payload given to Enter carries a null profiler.
                AttachTargetingStateMachineComponent(entity, targetingAttributes, initialState, eventBroadcaster, null);
            };
        }
    }
}
