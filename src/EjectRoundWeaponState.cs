#region Using Directives

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;

#endregion


namespace Carbon.Simulation
{
    //! Eject state for a weapon
    [PooledType]
    public sealed class EjectRoundWeaponState : WeaponStateBase, IReleasable
    {
        #region Private Fields

        //! Number of bursts remaining
        private int mBurstsRemaining;

        //! Number of shots remaining for current burst
        private int mShotsRemainingForBurst;

        //! Duration between shots
        private Real mDurationBetweenShots;

        //! Whether burst grace was active on state entry
        private bool mWasBurstGraceActive;

        //! Time remaining to burst grace on state entry
        private Real mBurstGraceTimeRemaining;

        //! Whether to trigger burst start on state enter
        private bool mTriggerBurstStartOnEnter;

        //! Whether a burst ending tactic has already been triggered
        private bool mBurstEndingEventTriggered;

        #endregion


        #region Public Fields

        /// <summary>
        /// Set false by every Setup call; it is never read inside this class.
        /// </summary>
        public bool TriggerBurstEndAfterExiting;

        #endregion


        #region Lifetime Methods

        //! Constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public EjectRoundWeaponState()
        {
        }

        #endregion


        #region Public Methods

        //! Setup this state with the given behavior on start of a new burst
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(WeaponAttributes weaponAttributes)
        {
            // Starts a fresh burst: one burst of the weapon's shots.
            Setup(1, weaponAttributes);
        }

        //! Setup this state with the given behavior on entering an already-running burst
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(int burstsRemaining, WeaponAttributes weaponAttributes)
        {
            // Passes ShotsPerBurst as the shots remaining for the burst, spread evenly over the
            // burst's time, and marks it as a new burst, so Enter reports a burst start.
            int shotsPerBurst = weaponAttributes.ShotsPerBurst > 0 ? weaponAttributes.ShotsPerBurst : 1;
            Setup(
                burstsRemaining,
                shotsPerBurst,
                weaponAttributes.EffectiveBurstTime / shotsPerBurst,
                weaponAttributes.BurstGraceTime,
                true);
        }

        //! Setup this state with the given behavior
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(
            int burstsRemaining,
            int shotsRemainingForBurst,
            Real durationBetweenShots,
            Real burstGraceTime,
            bool isNewBurst)
        {
            // Setup overwrites every counter, so a reused instance carries no shot or burst counts
            // from its previous use.
            mBurstsRemaining = burstsRemaining;
            mShotsRemainingForBurst = shotsRemainingForBurst;
            mDurationBetweenShots = durationBetweenShots;

            // This state totally ignores the duration variable
            Duration = 0;
            // Without a resumed grace, TimeRemaining starts at zero, so the first tick already
            // reaches the shot handling.
            TimeRemaining = 0;

            // If this state is entered already in burst grace, resume it
            if (mWasBurstGraceActive)
            {
                Duration = burstGraceTime;
                // Resumes where grace stopped; for example, with a 0.5 grace and 0.2 left,
                // Duration is 0.5 and TimeRemaining is 0.2.
                TimeRemaining = mBurstGraceTimeRemaining;
                mWasBurstGraceActive = false;
            }

            // Prepare for eventual burst start/end
            mTriggerBurstStartOnEnter = isNewBurst;
            // Both burst-end flags are cleared here so an ending from an earlier burst cannot
            // suppress events in this one.
            mBurstEndingEventTriggered = false;
            TriggerBurstEndAfterExiting = false;
        }

        #endregion


        #region IReleasable Implementation

        //! Release this object to the pool
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IReleasable.Release()
        {
            // Do nothing.
        }

        #endregion


        #region WeaponStateBase Overrides

        // Intentionally overridden to downcast type
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetType()
        {
            // Returns the concrete type directly because the base declares GetType as abstract and
            // hides the object version.
            return typeof(EjectRoundWeaponState);
        }

        //! Enter this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // The weapon is the state machine the payload carries.
            Weapon weaponEntityComponent = payload.WeaponStateMachine;

            // If this state is entered already in burst grace...
            if (mWasBurstGraceActive)
            {
                // Enter grace
                weaponEntityComponent.EnterBurstGrace(entity);
            }

            // Consumed on the first Enter, so entering again later in the same burst does not
            // report a second burst start.
            if (mTriggerBurstStartOnEnter)
            {
                // Report burst started
                weaponEntityComponent.OnBurstStarted(entity);

                // Don't report burst start again if this the state is re-entered later...
                mTriggerBurstStartOnEnter = false;
            }
        }

        //! Exit this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> entity, WeaponStatePayload payload)
        {
        }

        //! Advance state time by an extern source of time
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void AdvanceStateTime(WeaponStatePayload payload, Real processorTimeRemaining)
        {
            // Base implementation will advance time already; but if this is a burst ending state...
            if (mBurstEndingEventTriggered)
            {
                // Ignore the extern time source. This is to ensure this state does not exit prematurely
            }
            else
            {
                // Proceed normally
                base.AdvanceStateTime(payload, processorTimeRemaining);
            }
        }

        /// <summary>
        /// A shot is ejected when the remaining time, minus the time still needed for later shots,
        /// falls within one fixed step. If the weapon unloads partway through, this method ends the
        /// burst once and then stops taking outside time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override WeaponStateBase OnTickState(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // Check to ensure reloading has not become required while the gun was delayed
            if (CanWeaponFire(payload.WeaponStateMachine) == false)
            {
                // Check to ensure this state can be delayed
                Debug.Assert(
                    mBurstEndingEventTriggered == false,
                    $"{nameof(EjectRoundWeaponState)} has requested to be delayed when it's already burst-ending");
                if (mBurstEndingEventTriggered == false)
                {
                    // Indicate burst end triggered
                    mBurstEndingEventTriggered = true;

                    // Request delay
                    TimeRemaining = 0;

                    // Report burst end
                    Weapon weaponEntityComponent = payload.WeaponStateMachine;
                    // Reported at most once per setup because the check guards on the flag that
                    // was set just above.
                    weaponEntityComponent.OnBurstEnded(entity);
                }
            }

            // Simulation approach: Round is initially ready to eject, so computing current eject round is trivial
            int totalShotsFired = mShotsRemainingForBurst;
            int firedShots = payload.ShotsFiredForBurst;
            // Shots still due in this burst; for example, 5 remaining and 2 fired leaves 3.
            int currentShotNum = totalShotsFired - firedShots;

            // Compute shot start times; if this state is meant to end soon
            if (TimeRemaining - (mDurationBetweenShots * currentShotNum) <= payload.DeltaTime)
            {
                // Eject a final round
                EjectRound(entity, payload);

                // Indicate burst end will be triggered
                mBurstEndingEventTriggered = true;
            }

            // Proceed to next burst, burst grace, or random delay
            if (TimeRemaining <= 0)
            {
                // Counted down only once the time is used up, so each elapsed shot interval
                // consumes exactly one shot.
                mShotsRemainingForBurst--;

                // If there are no shots left for this burst...
                if (mShotsRemainingForBurst <= 0)
                {
                    // A burst is consumed only after its last shot; grace can keep the state alive
                    // after the count reaches zero.
                    mBurstsRemaining--;

                    // If there are no more bursts left...
                    if (IsBurstGraceActive(payload) == false && mBurstsRemaining <= 0)
                    {
                        // Exit: the burst ends with its cooldown
                        return payload.WeaponStateMachine.CurrentBurstEndState;
                    }

                    // Or start a new burst
                    return this;
                }
                // Or start a new shot
                else
                {
                    // Extend time remaining
                    TimeRemaining += mDurationBetweenShots;

                    // Eject round
                    EjectRound(entity, payload);

                    // TimeRemaining was extended above, so the next shot waits for one full shot
                    // interval.
                    return this;
                }
            }

            // Proceed in this state
            return this;
        }

        //! Checksum this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            // The order of fields matters; changing it changes the checksum that networked
            // simulations compare.
            int hash = 17;

            hash = (hash * 23) + mBurstsRemaining.GetHashCode();
            hash = (hash * 23) + mShotsRemainingForBurst.GetHashCode();
            hash = (hash * 23) + mDurationBetweenShots.GetHashCode();

            return hash;
        }

        #endregion


        #region Private Utility Methods

        //! Eject a new round
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EjectRound(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // The payload counters are incremented only after the component ejects, so both always
            // move by exactly one per round.
            payload.WeaponStateMachine.EjectRound(entity);
            
            payload.ShotsFiredForBurst++;
            payload.TotalShotsFired++;
        }

        //! Check whether weapon is in burst grace and decrement the remaining
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsBurstGraceActive(WeaponStatePayload payload)
        {
            // Check to resume from burst grace later
            if (payload.CachedWeaponAttributes.BurstGraceTime > 0)
            {
                // Grace lasts one shot interval longer than configured; for example, 0.3 grace and
                // 0.1 between shots gives 0.4.
                Real effectiveBurstGraceTime = payload.CachedWeaponAttributes.BurstGraceTime +
                                               mDurationBetweenShots;

                // Check to consume burst grace time
                if (payload.BurstGraceAccumulator < effectiveBurstGraceTime)
                {
                    // Each call adds one fixed step, so grace ends after a set number of ticks and
                    // does not depend on frame time.
                    payload.BurstGraceAccumulator += payload.DeltaTime;

                    if (payload.BurstGraceAccumulator < effectiveBurstGraceTime)
                    {
                        return true;
                    }
                }
            }

            // Also returns false when grace is configured as zero or below, or when the
            // accumulator has already run out.
            return false;
        }

        //! Check whether the weapon can fire based on reload requirement
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanWeaponFire(Weapon weapon)
        {
            bool isWeaponLoaded = weapon.IsLoaded;

            return isWeaponLoaded;
        }

        #endregion
    }
}
