/*
 * Builds the blueprint initializer that puts a power grid provider component on a new entity.
 * CreateInitializer wraps Initializer in a delegate that captures the entity process, so the
 * result fits the three-argument initializer signature while still passing the process along.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class PowerGridProviderInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Initializer(
            Entity<Sim> entity,
            EntityBlueprintElement attributes,
            EntityBlueprint entityBlueprint,
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Reads the provider attributes from the blueprint element; the processor powers the
            // grid around the entity once it stands on the map.
            var extensions = attributes as PowerGridProviderAttributes;
            // The element is cast with as, so an element of another type yields null attributes;
            // the component is still added, but the power update skips it.
            entity.AddComponent(PowerGridProviderComponent.Reserve(extensions));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            EntityInitializer<Sim> entityInitializer = (entity, attributes, entityBlueprint) =>
            {
                Initializer(entity, attributes, entityBlueprint, entityProcess);
            };
            return entityInitializer;
        }
    }
}
