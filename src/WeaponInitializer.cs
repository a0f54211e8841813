/*
 * Builds the entity initializer that gives a weapon component to entities whose blueprint element
 * is weapon attributes. CreateInitializer captures the event broadcaster in a local function and
 * returns it as the delegate. Each call passes the entity on to
 * WeaponHelper.CreateWeaponComponent, and elements of any other type are skipped.
 */
using Carbon.Audio;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public static class WeaponInitializer
    {
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, IEventBroadcaster eventSystem)
        {
            if (attributes is Data.WeaponAttributes weaponAttributes)
            {
                WeaponHelper.CreateWeaponComponent(entity, weaponAttributes, eventSystem);
            }
        }

        public static EntityInitializer<Sim> CreateInitializer(IEventBroadcaster eventSystem)
        {
            void DelegateInitializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
            {
                Initializer(entity, attributes, entityBlueprint, eventSystem);
            }

            return DelegateInitializer;
        }

    }
}
