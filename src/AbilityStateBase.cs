using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using Carbon.Core.Diagnostics;
using Carbon.Core.Logging;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace Carbon.Simulation
{
    /// <summary>
    /// Bundles the per-tick context that states need. A new one is built for each call, so it
    /// carries no persistent state.
    /// </summary>
    public struct AbilityStatePayload
    {
        public readonly Ability Ability;
        public readonly IEventBroadcaster EventBroadcaster;
        public readonly GameAttributes GameAttributes;
        public readonly PoolManager AbilityStatePools;
        /// <summary>
        /// The services the ability's cast action runs with.
        /// </summary>
        public readonly ActionDependencies ActionDependencies;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityStatePayload(Ability ability, IEventBroadcaster eventBroadcaster, GameAttributes gameAttributes, PoolManager abilityStatePools, ActionDependencies actionDependencies)
        {
            Ability = ability;
            EventBroadcaster = eventBroadcaster;
            GameAttributes = gameAttributes;
            AbilityStatePools = abilityStatePools;
            ActionDependencies = actionDependencies;
        }
    }

    /// <summary>
    /// Base for ability states. It owns the timer and runs OnTickState only once the timer has run
    /// out.
    /// </summary>
    public abstract class AbilityStateBase
    {
        // This duration represents the Real amount of time this state is configured to occupy.
        private Real mDuration;

        // This timeRemaining represents the Real amount of time remaining for this state to be active.
        // It is used by cooldowns and active states, or any state that is intended to be active for a certain period.
        private Real mTimeRemaining;

        /// <summary>
        /// Declared here so that each concrete state must supply its own Type.
        /// </summary>
        public abstract System.Type GetType();

        public abstract AbilityStateFlags GetStateFlag();

        // These methods are meant to be overridden by derived concrete implementations
        // Enter/Exit are how states can communicate with remote entities, e.g. target empowered states and such.
        public abstract void Enter(Entity<Sim> entity, AbilityStatePayload payload);

        public abstract void Exit(Entity<Sim> entity, AbilityStatePayload payload);

        // This is the primary method for feeding the ability state machine
        // This base class processes termination, such that OnTick is only ticked while
        // this state has not been determined to be time constrained.
        protected abstract AbilityStateBase OnTickState(Entity<Sim> entity, AbilityStatePayload payload, Real deltaTime);

        protected abstract int OnGetChecksum();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityStateBase TickState(Entity<Sim> entity, AbilityStatePayload payload, Real processorTimeRemaining)
        {
            // The timer is consumed first; OnTickState receives only the time that is left after
            // the timer finishes.
            Real remainingProcessorTime = AdvanceStateTime(payload, processorTimeRemaining);

            // A state with no timer (zero) goes straight to OnTickState with the full time.
            if (mTimeRemaining <= Real.Zero)
            {
                return OnTickState(entity, payload, remainingProcessorTime);
            }
            else
            {
                return this;
            }
        }


        // Returns the amount of deltaTime, on its way to being processed
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual Real AdvanceStateTime(AbilityStatePayload payload, Real processorTimeRemaining)
        {
            // Example: with 0.3 remaining and a 0.5 tick, the timer hits 0 and 0.2 is handed back;
            // with a 0.1 tick, 0.2 remains and processing breaks for this tick.
            if (mTimeRemaining > Real.Zero)
            {
                // Let's take some time out of the remaining time to process, if we can.
                if (processorTimeRemaining >= mTimeRemaining)
                {
                    // The surplus is stored on the ability so that the processor can carry it into
                    // the next state in the same tick.
                    payload.Ability.ProcessorTimeRemainingForTick = processorTimeRemaining.Sub(mTimeRemaining);
                    mTimeRemaining = Real.Zero;
                    payload.Ability.BreakProcessingForTick = false;
                    return payload.Ability.ProcessorTimeRemainingForTick;
                }
                else
                {
                    mTimeRemaining = mTimeRemaining.Sub(processorTimeRemaining);
                    payload.Ability.ProcessorTimeRemainingForTick = Real.Zero;
                    // The timer used up the whole tick, so the processor sees zero time left and
                    // stops looping.
                    payload.Ability.BreakProcessingForTick = true;

                    return Real.Zero;
                }
            }

            // Time is passed through unchanged when no timer is running.
            return processorTimeRemaining;
        }

        public Real Duration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mDuration;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                mDuration = value;
            }
        }

        public Real TimeRemaining
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mTimeRemaining;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                mTimeRemaining = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InitTimeRemaining(Real duration, Real initialTimeRemaining, AbilityStatePayload payload)
        {
            // Catches re-entry while an old timer is still counting, which would drop that time
            // silently.
            Verify.True(mTimeRemaining <= Real.Zero, "Ability State is initializing its tick");

            TimeRemaining = initialTimeRemaining;
            Duration = duration;
            // Only checks in debug builds that the state is installed as CurrentState before its
            // timer starts.
            InitTimeInitialized(payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearTimeRemaining()
        {
            // Forces the timer to zero so that the next TickState reaches OnTickState straight
            // away.
            mTimeRemaining = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        protected void InitTimeInitialized(AbilityStatePayload payload)
        {
            // Conditional on DEBUG, so the whole call, and the evaluation of its arguments,
            // disappears from release builds.
            Verify.True(ReferenceEquals(payload.Ability.CurrentState, this), "Ability State is being improperly entered");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        protected void ResetTimeInitialized(AbilityStatePayload payload)
        {
            Verify.True(ReferenceEquals(payload.Ability.CurrentState, this), "Ability State is being improperly exited");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            return OnGetChecksum();
        }
    }
}
