using Carbon.Core.Entities;
using Carbon.Core.Utility.Profiler;
using System;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class WeaponEntityArrayInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, EntityProcess<Sim, SimCreationPayload> entityProcess, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            var weaponEntityArrayAttributes = attributes as WeaponEntityArrayAttributes;

            // Blueprint elements of other types are skipped.
            if (weaponEntityArrayAttributes != null)
            {
                InitWeaponEntityArray(entity, weaponEntityArrayAttributes, entityBlueprint, entityProcess, profiler);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(EntityProcess<Sim, SimCreationPayload> entityProcess, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            return (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, entityProcess, profiler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitWeaponEntityArray(Entity<Sim> entity, WeaponEntityArrayAttributes weaponEntityArrayAttributes, EntityBlueprint entityBlueprint, EntityProcess<Sim, SimCreationPayload> entityProcess, ScopeBasedProfiler<SimProfilerCategory> profiler)
        {
            var weaponEntityArray = WeaponEntityArray<Sim>.Reserve(weaponEntityArrayAttributes);

            try
            {
                // The array is bound before the weapons are added. Any failure removes the
                // reserved array and rethrows.
                entity.AddComponent(weaponEntityArray);

                for (var i = 0; i < weaponEntityArrayAttributes.PermanentWeapons.Length; i++)
                {
                    // Equipping the weapon adds it to the holder's array.
                    InitializeWeaponBinding(weaponEntityArrayAttributes.PermanentWeapons[i], entity, entityProcess);
                }

                // The array is announced only after every weapon has been bound.
                entityProcess.Post(WeaponEntityArrayComponentAttachedEvent.GetEvent(entity));
            }
            catch(Exception)
            {
                entity.RemoveComponent<WeaponEntityArray<Sim>>();
                weaponEntityArray.Release();

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Entity<Sim> InitializeWeaponBinding(WeaponBindingBase weaponBinding, Entity<Sim> weaponOwner, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The weapon entity is made from the binding's blueprint for its owner, then equipped.
            EntityBlueprint weaponBlueprint = weaponBinding.Blueprint;
            var weapon = WeaponHelper.CreateWeaponEntity(weaponBlueprint, weaponOwner, WeaponBuffParentOption.WeaponHolder, entityProcess);

            // we need to equip so the weapon is held by the Entity
            WeaponHelper.EquipWeapon(weapon, weaponBlueprint, weaponOwner, entityProcess, weaponBinding.EnabledByDefault);

            return weapon;
        }
    }
}
