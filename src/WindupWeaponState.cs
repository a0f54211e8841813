/*
 * Runs a weapon's windup: Setup loads a windup time into Duration and TimeRemaining. On each tick,
 * the base TickState subtracts processor time (once the payload marks time initialized), then
 * OnTickState checks the remainder. When the remainder is zero or less, it builds an eject-round
 * state for a fresh burst and returns it as the next state. Enter and Exit do nothing.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;

#endregion


namespace Carbon.Simulation
{
    //! Windup
    [PooledType]
    public sealed class WindupWeaponState : WeaponStateBase, IReleasable
    {
        #region Private Data Fields

        //! Windup duration for this state
        private Real mWindupTime;

        #endregion


        #region Lifetime Methods

        //! Constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public WindupWeaponState()
        {
        }

        #endregion


        #region Public Methods

        //! Setup this state with the given behavior
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Real windupTime)
        {
            this.mWindupTime = windupTime;

            // Both values start at the windup time. For example, a windup of 2 with ticks of 0.5
            // reaches 0 on the fourth tick, and that tick hands off to ejecting.
            Duration = mWindupTime;
            TimeRemaining = mWindupTime;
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
            return typeof(WindupWeaponState);
        }

        //! Enter this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, WeaponStatePayload payload)
        {
        }

        //! Exit this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> entity, WeaponStatePayload payload)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override WeaponStateBase OnTickState(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // The test is <= rather than ==, so a tick that overshoots past zero still ends the
            // windup.
            if (TimeRemaining <= 0)
            {
                EjectRoundWeaponState ejectRoundWeaponState = new EjectRoundWeaponState();
                // The one-argument Setup starts a single burst of ShotsPerBurst shots (at least
                // 1), marked as new so that its Enter reports the burst start.
                ejectRoundWeaponState.Setup(payload.CachedWeaponAttributes);

                return ejectRoundWeaponState;
            }

            return this;
        }

        //! Checksum this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            int hash = 17;

            // Only the windup time is mixed in here. GetChecksum adds Duration and TimeRemaining
            // on top of it.
            hash = (hash * 23) + mWindupTime.GetHashCode();

            return hash;
        }

        #endregion
    }
}
