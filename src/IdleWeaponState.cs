#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Time;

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
            // GetSafe is used here, unlike the other states, which call Get.
            WeaponEntityComponent weaponEntityComponent = entity.GetSafe<WeaponEntityComponent>();

            // Handle by fire mode...
            switch (payload.CachedWeaponAttributes.FireMode)
            {
                // An existing burst resumes with its current attributes; only a fresh eject
                // request advances the burst.
                case FireMode.Continuous:
                {
                    if (weaponEntityComponent.IsBursting)
                    {
                        // Begin firing
                        return weaponEntityComponent.CurrentBurstCaliberState;
                    }
                    else if (payload.EjectRequested)
                    {
                        // Set the current burst
                        payload.CurrentBurst = payload.CurrentBurst.Advance(payload.CachedWeaponAttributes);

                        // Begin firing
                        return weaponEntityComponent.CurrentBurstCaliberState;
                    }
                    
                    // With no burst and no request, the weapon stays idle.
                    break;
                }
                // Single fire waits for held input before firing during a burst.
                case FireMode.Single:
                {
                    if (weaponEntityComponent.IsBursting)
                    {
                        // When the input is released mid-burst, the weapon does not fire and stays
                        // idle.
                        if (weaponEntityComponent.BurstInputState == true)
                        {
                            // Begin firing
                            return weaponEntityComponent.CurrentBurstCaliberState;
                        }

                        // If custom eject action, set the current burst so next tap uses next burst attributes
                        // Else, ignore because eject events are guaranteed to happen at burst start
                        if (payload.CachedWeaponAttributes.CustomEjectAction)
                        {
                            // Set the current burst
                            payload.CurrentBurst = payload.CurrentBurst.Advance(payload.CachedWeaponAttributes);
                        }
                    }
                    else if (payload.EjectRequested)
                    {
                        // Set the current burst
                        payload.CurrentBurst = payload.CurrentBurst.Advance(payload.CachedWeaponAttributes);

                        // Begin firing
                        return weaponEntityComponent.CurrentBurstCaliberState;
                    }

                    // Falls through to stay idle when not firing.
                    break;
                }
                // Auto never stays idle; either branch leaves this state on every tick.
                case FireMode.Auto:
                {
                    // Auto fire mode is always on, and always proceeds in its non-first shot; the only way to stop it
                    // is to reload

                    if (weaponEntityComponent.IsBursting || payload.EjectRequested)
                    {
                        // An active burst or a pending request keeps the current burst without
                        // advancing it.
                        return weaponEntityComponent.CurrentBurstCaliberState;
                    }

                    // Start a new burst...
                    payload.CurrentBurst = payload.CurrentBurst.Advance(payload.CachedWeaponAttributes);

                    // Begin firing
                    return weaponEntityComponent.CurrentBurstCaliberState;
                }
            }

            // Remain idle
            return this;
        }
    }
}
