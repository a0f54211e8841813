/*
 * A predicate struct passed as the generic argument to the AttackHelper range queries. It accepts
 * a weapon only if the weapon has a Weapon component whose state is set and is not
 * UninitializedWeaponState. It also requires Weapon.WeaponMatchesTargetingEntity to agree for the
 * stored targeting entity.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Entities;


namespace Carbon.Simulation
{
    public struct WeaponMatchesTargetingEntityPredicate : IPredicate<Entity<Sim>>
    {
        public readonly Entity<Sim> TargetingEntity;
        
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WeaponMatchesTargetingEntityPredicate(Entity<Sim> targetingEntity)
        {
            TargetingEntity = targetingEntity;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Invoke(Entity<Sim> weaponEntity)
        {
            Weapon weaponComponent = weaponEntity.GetComponent<Weapon>();
            if (weaponComponent == null || weaponComponent.CurrentState == null || weaponComponent.CurrentState.GetType() == typeof(UninitializedWeaponState))
                return false;

            return Weapon.WeaponMatchesTargetingEntity(weaponEntity, TargetingEntity);
        }
    }
}
