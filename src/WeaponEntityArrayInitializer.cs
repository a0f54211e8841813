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
            if (weaponEntityArrayAttributes.HasReference())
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
                // The array is bound before the weapons are added. Any failure disposes the
                // reserved array and rethrows.
                BlueprintBinderBase<Sim, SimCreationPayload>.ReinitializeProperty(entity, weaponEntityArray, profiler);

                for (var i = 0; i < weaponEntityArrayAttributes.PermanentWeapons.Length; i++)
                {
                    var weapon = InitializeWeaponBinding(weaponEntityArrayAttributes.PermanentWeapons[i], entity, entityProcess);

                    weaponEntityArray.AddPermanentWeapon(weapon);
                }

                // The array is registered with the runner only after every weapon has been bound.
                SimRunner.WeaponEntityArrayRunner.Values.Add(entity, weaponEntityArray);
            }
            catch(Exception)
            {
                weaponEntityArray.DisposeIfReferenceIsNotNull();

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Entity<Sim> InitializeWeaponBinding(WeaponBindingBase weaponBinding, Entity<Sim> weaponOwner, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The owner is set on the binding before the entity is resolved from it.
            weaponBinding.SetReference(weaponOwner);

            var weapon = entityProcess.GetEntityFromBinding(weaponBinding);

            // we need to init so the components gets added to the Entity
            entityProcess.BindAndInitializeComponentsOfEntity(weapon);

            return weapon;
        }
    }
}
