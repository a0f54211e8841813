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
    //! Cooldown state for a weapon
    [PooledType]
    public sealed class CooldownWeaponState : WeaponStateBase, IReleasable
    {
        #region Private Data Fields

        //! Time remaining of this cooldown state
        private Real mCooldownTime;

        //! Number of bursts remaining
        private int mBurstsRemaining;

        #endregion


        #region Lifetime Methods

        //! Constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public CooldownWeaponState()
        {
        }

        #endregion


        #region Public Methods

        //! Setup this state with the given behavior
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Real cooldownTime, int burstsRemaining)
        {
            // The values are kept in fields only so the checksum covers them; the countdown itself
            // runs on TimeRemaining.
            this.mCooldownTime = cooldownTime;
            this.mBurstsRemaining = burstsRemaining;

            Duration = mCooldownTime;
            TimeRemaining = mCooldownTime;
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
            // Overrides the base class's abstract GetType so each state reports its concrete type.
            return typeof(CooldownWeaponState);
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

        /// <summary>
        /// When the cooldown expires, the branch that goes back to Idle reports the burst end
        /// exactly once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override WeaponStateBase OnTickState(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // Proceed
            if (TimeRemaining <= 0)
            {
                // Each tick after expiry consumes one burst, and TimeRemaining is not reset, so
                // later bursts run with no cooldown between them.
                mBurstsRemaining--;

                // Proceed to ready/burst
                if (mBurstsRemaining <= 0)
                {
                    // Indicate burst end event
                    Weapon weaponEntityComponent = payload.WeaponStateMachine;

                    // Because this is a cooldown state, burst end is reported before cooldown. This is to ensure good
                    // timing of reporting burst start/end
                    weaponEntityComponent.OnBurstEnded(entity);

                    // With burstsRemaining at zero or below on entry, the first expiry already
                    // ends the burst.
                    return IdleWeaponState.Instance;
                }
                else
                {
                    // This is mainly to consume random delays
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
            // Both fields are hashed in a fixed order, so a peer with a different cooldown gets a
            // different checksum.
            int hash = 17;

            hash = (hash * 23) + mBurstsRemaining.GetHashCode();
            hash = (hash * 23) + mCooldownTime.GetHashCode();

            return hash;
        }

        #endregion
    }
}
