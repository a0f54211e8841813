#region Using Directives

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

#endregion


namespace Carbon.Simulation
{
    //! A class that manages weapon state behavior and data
    public abstract class WeaponStateBase
    {
        #region Public Fields

        //! Time that this state utilized for processing
        public Real Duration
        {
            // Total length of the state, used for progress; only derived states may set it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mDuration;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => mDuration = value;
        }

        //! Time remaining to process this state
        public Real TimeRemaining
        {
            // Counts down by outside time and may go negative, since states compare it against
            // zero or below.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mTimeRemaining;
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => mTimeRemaining = value;
        }

        #endregion


        #region Private Fields
        
        //! Duration of this state
        private Real mDuration;

        //! Duration remaining in this state
        private Real mTimeRemaining;

        #endregion


        #region Protected Methods

        //! Initialize time remaining before this state can be timed
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InitTimeRemaining(Real duration, Real timeRemaining, WeaponStatePayload payload)
        {
            // Setting time this way marks the payload as initialized, which lets AdvanceStateTime
            // begin counting down.
            Duration = duration;
            TimeRemaining = timeRemaining;

            InitTimeInitialized(payload);
        }

        //! Set the time from the given payload
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        protected void InitTimeInitialized(WeaponStatePayload payload)
        {
            // Catches two states initializing time without a reset between them; this check and
            // flag exist only in DEBUG builds.
            Debug.Assert(payload.TimeInitialized == false,
                $"Time was already initialized while initializing state: {GetType().Name}");

            payload.TimeInitialized = true;
        }

        //! Reset time to non-initialized
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        protected void ResetTimeInitialized(WeaponStatePayload payload)
        {
            // Without DEBUG, this call and InitTimeInitialized are removed, so the TimeInitialized
            // flag keeps whatever value it already has.
            payload.TimeInitialized = false;
        }

        #endregion


        #region State Methods

        //! Handle entering this state
        public abstract void Enter(Entity<Sim> weaponEntity, WeaponStatePayload payload);

        //! Handle exiting this state
        public abstract void Exit(Entity<Sim> weaponEntity, WeaponStatePayload payload);


        //! Tick this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponStateBase TickState(Entity<Sim> weaponEntity, WeaponStatePayload payload, Real processorTimeRemaining)
        {
            // Advance state time if necessary
            AdvanceStateTime(payload, processorTimeRemaining);

            // Advance states
            WeaponStateBase newState = OnTickState(weaponEntity, payload);

            // Return the new state
            return newState;
        }

        //! Advance state time by an extern source of time
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void AdvanceStateTime(WeaponStatePayload payload, Real processorTimeRemaining)
        {
            // Advance time for this data state; but ensure time was initialized in this state at least once before
            // decrement
            if (payload.TimeInitialized)
            {
                // Decrement time remaining
                TimeRemaining -= processorTimeRemaining;
            }
        }

        //! Let derived classes tick the weapon
        protected abstract WeaponStateBase OnTickState(Entity<Sim> weaponEntity, WeaponStatePayload payload);

        #endregion


        #region Checksum Methods

        // Use public method for further processing
        protected abstract int OnGetChecksum();

        /// <summary>
        /// The base fields are hashed after the derived ones, so every state's checksum includes
        /// its own timing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // Uses the same 17 and 23 scheme as the state checksums so results can be compared
            // across peers.
            int hash = 17;

            hash = (hash * 23) + OnGetChecksum();
            // Duration and TimeRemaining are hashed as well, so timing drift between peers shows
            // up in the checksum.
            hash = (hash * 23) + Duration.GetHashCode();
            hash = (hash * 23) + TimeRemaining.GetHashCode();

            return hash;
        }

        #endregion


        #region Lifetime Methods

        //! Get the type of this state
        public abstract Type GetType();

        #endregion
    }
}
