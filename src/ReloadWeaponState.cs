#region Using Directives

using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Numerics.Q64;

#endregion


namespace Carbon.Simulation
{
    //! Reload state for a weapon
    [PooledType]
    public sealed class ReloadWeaponState : WeaponStateBase, IReleasable
    {
        #region Private Data Fields

        //! Reload duration of this state
        private Real mReloadTime;

        #endregion


        #region Lifetime Methods

        //! Constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public ReloadWeaponState()
        {
        }

        #endregion


        #region Public Methods

        //! Setup this state with the given behavior
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Real reloadTime)
        {
            // Stored only so the checksum covers it; the countdown runs on TimeRemaining.
            this.mReloadTime = reloadTime;

            Duration = reloadTime;
            TimeRemaining = reloadTime;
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
            // Overrides the base class's abstract GetType so the state reports its concrete type.
            return typeof(ReloadWeaponState);
        }

        //! Enter this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // Enter and Exit pair the reload-requested and reloaded events, so listeners see each
            // reload begin and end.
            Weapon weaponEntityComponent = payload.WeaponStateMachine;

            // Report reload requested
            weaponEntityComponent.OnReloadRequested(entity);
        }

        //! Exit this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> entity, WeaponStatePayload payload)
        {
            Weapon weaponEntityComponent = payload.WeaponStateMachine;

            // Report reload ended
            weaponEntityComponent.OnReloaded(entity);
        }

        //! Simulation approach: Tick this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override WeaponStateBase OnTickState(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // Proceed
            if (TimeRemaining <= 0)
            {
                // Prepare the weapon again
                payload.Prepare(entity, payload.RawWeaponAttributes);

                // Returning to Idle leads to Exit, which reports the reload as finished once
                // Prepare has run.
                return IdleWeaponState.Instance;
            }

            // Proceed in this state
            return this;
        }

        //! Checksum this state
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            // Hashes the configured reload time; the remaining time is added by the base checksum.
            int hash = 17;

            hash = (hash * 23) + mReloadTime.GetHashCode();

            return hash;
        }

        #endregion
    }
}
