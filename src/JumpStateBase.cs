using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Reflection;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public abstract partial class JumpStateBase
    {
        /// <summary>
        /// Duration is the full length of the current phase, and TimeRemaining counts down from it
        /// once per tick.
        /// </summary>
        Real mDuration;
        Real mTimeRemaining;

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

        /// <summary>
        /// Sets both values at once. Passing equal values starts the phase from its beginning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InitTimeRemaining(Real duration, Real timeRemaining, JumpStatePayload payload)
        {
            Duration = duration;
            TimeRemaining = timeRemaining;
        }

        /// <summary>
        /// Conditional on DEBUG, so calls to these are removed from release builds. They must never
        /// hold simulation logic.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        protected void InitTimeInitialized(JumpStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        protected void ResetTimeInitialized(JumpStatePayload payload)
        {
        }

        /// <summary>
        /// Lets the subclass choose the next state first, then charges this tick's time to the
        /// current state. Returns the state to use next, which may be this same instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public JumpStateBase TickState(Entity<Sim> jumpingEntity, JumpStatePayload payload, Real processorTimeRemaining)
        {
            var newState = OnTickState

            (jumpingEntity, payload);

            // The state takes the rest of the tick, which ends the tick's processing, unless its
            // phase ends inside the tick (HandlePastJumpStateDuration clears the flag again).
            payload.JumpComponent.BreakProcessingForTick = true;

            // Runs after OnTickState, so a transition chosen this tick still charges the elapsed
            // time to the state being left.
            AdvanceStateTime(payload, processorTimeRemaining);

            return newState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void AdvanceStateTime(JumpStatePayload payload, Real processorTimeRemaining)
        {
            // With 0.5 remaining and a 0.2 tick, 0.3 is left and the method returns. With 0.1
            // remaining it drops to -0.1 and the overrun path runs. Landing exactly on zero also
            // counts as finished.
            TimeRemaining -= processorTimeRemaining;
            if (TimeRemaining > Real.Zero)
                return;

            HandlePastJumpStateDuration(processorTimeRemaining, payload);
        }

        /// <summary>
        /// The phase ended inside this tick: the time past its end goes to the next state in the
        /// same tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void HandlePastJumpStateDuration(Real processorTimeRemaining, JumpStatePayload payload)
        {
            payload.JumpComponent.ProcessorTimeRemainingForTick = -TimeRemaining;
            TimeRemaining = Real.Zero;
            payload.JumpComponent.BreakProcessingForTick = false;
        }

        public abstract void Enter(Entity<Sim> jumpingEntity, JumpStatePayload payload);

        public abstract void Exit(Entity<Sim> jumpingEntity, JumpStatePayload payload);

        /// <summary>
        /// The jumping entity's jump is shut down (or the entity is gone): a state drops what it
        /// keeps of it. A shared state keeps nothing per entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void RemoveEntity(Entity<Sim> jumpingEntity, JumpStatePayload payload)
        {
        }

        protected abstract JumpStateBase OnTickState(Entity<Sim> jumpingEntity, JumpStatePayload payload);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            return OnGetChecksum

            ();
        }

        protected abstract int OnGetChecksum();

        /// <summary>
        /// Declared abstract to hide object.GetType, so every concrete state must report its own
        /// type here.
        /// </summary>
        public abstract Type GetType();
    }
}
