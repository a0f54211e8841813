/*
 * Pooled synchronous event reporting that an AI-assigned ability on an entity moved from one state
 * to another among pending, executing and finished. Instances come from the event pool through
 * GetEvent and are reset on release, so a recycled event never carries an earlier entity or
 * ability.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Pooling;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;
using Carbon.Core;

namespace Carbon.Simulation
{
    public class AIAssignedAbilityTransitionEvent : SynchronousEvent<AIAssignedAbilityTransitionEvent>
    {
        /// <summary>
        /// Declared order gives Pending 0, Executing 1 and Finished 2; Pending is also the value
        /// both states reset to.
        /// </summary>
        public enum Transition : int
        {
            Pending = 0,
            Executing,
            Finished
        };

        public Entity<Sim> Entity;

        public AbilityAttributes Ability;

        public Transition PreviousState;

        public Transition CurrentState;

        /// <summary>
        /// Get the Event from the pool. 
        /// [INTERNAL USE ONLY][TEST ONLY]
        /// </summary>
        /// <param name="entity">The entity concerned by the transition</param>
        /// <param name="ability">The ability concerned by the transition</param>
        /// <param name="previousState">The transition previous state</param>
        /// <param name="currentState">The transition current state</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AIAssignedAbilityTransitionEvent GetEvent(Entity<Sim> entity, AbilityAttributes ability, Transition previousState, Transition currentState)
        {
            // The pooled instance may be a recycled one; every field is overwritten below, so none
            // of its earlier data survives.
            AIAssignedAbilityTransitionEvent command = GetEvent();

            command.Entity = entity;
            command.Ability = ability;
            command.PreviousState = previousState;
            command.CurrentState = currentState;

            return command;
        }

        /// <summary>
        /// Called when the entity is release from the event pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Resetting here is what keeps a reused event from reporting the previous entity and
            // ability.
            Entity = Entity<Sim>.Invalid;
            Ability = null;
            PreviousState = Transition.Pending;
            CurrentState = Transition.Pending;
        }
    }
}
