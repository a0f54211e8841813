#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

#endregion


namespace Carbon.Simulation
{
    //! Ready state for a weapon
    public sealed class IdleWeaponState : SingletonWeaponStateBase<IdleWeaponState>
    {
        /// <summary>
        /// A shared singleton holds no state of its own; every decision here reads the payload and
        /// the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override WeaponStateBase OnTickState(Entity<Sim> entity, WeaponStatePayload payload)
        {
            // The weapon entity's weapon is the state machine the payload carries.
            Weapon weaponEntityComponent = payload.WeaponStateMachine;

            // Handle by fire mode...
            if (payload.CachedWeaponAttributes.ContinuousFire)
            {
                // An existing burst resumes with its current attributes; only a fresh eject
                // request begins a new burst.
                if (weaponEntityComponent.IsBursting)
                {
                    // Begin firing
                    return weaponEntityComponent.CurrentBurstCaliberState;
                }
                else if (payload.EjectRequested)
                {
                    // Begin firing
                    return weaponEntityComponent.CurrentBurstCaliberState;
                }
            }
            // Bursts of shots wait for the weapon to hold a target it can fire at.
            else
            {
                if (weaponEntityComponent.IsBursting)
                {
                    // When the target is lost mid-burst, the weapon does not fire and stays
                    // idle.
                    if (payload.EjectRequested)
                    {
                        // Begin firing
                        return weaponEntityComponent.CurrentBurstCaliberState;
                    }
                }
                else if (!weaponEntityComponent.IsLoaded)
                {
                    // A weapon that has fired its bursts reloads before it fires again.
                    return weaponEntityComponent.CurrentReloadState;
                }
                else if (payload.EjectRequested)
                {
                    // Begin firing
                    return weaponEntityComponent.CurrentBurstCaliberState;
                }
            }

            // Remain idle
            return this;
        }
    }
}
