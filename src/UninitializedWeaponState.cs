/*
 * A weapon state whose tick moves the weapon on at once: it assigns IdleWeaponState.Instance to
 * the weapon's CurrentState and returns null. Until that tick,
 * WeaponMatchesTargetingEntityPredicate rejects the weapon.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    public sealed class UninitializedWeaponState : SingletonWeaponStateBase<UninitializedWeaponState>
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override WeaponStateBase OnTickState(Entity<Sim> entity, WeaponStatePayload payload)
        {
            Weapon weaponComponent = payload.WeaponStateMachine;
            weaponComponent.CurrentState = IdleWeaponState.Instance;
            return null;
        }
    }
}
