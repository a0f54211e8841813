using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Processes;
using Carbon.Jobs;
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
            // Reads the provider attributes from the blueprint element; nothing is attached to the
            // entity here.
            var extensions = attributes.As<PowerGridProviderAttributes>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var entityInitializer = EntityInitializerPool.Reserve();
            entityInitializer.OnInitialize += (entity, attributes, entityBlueprint) =>
            {
                Initializer(entity, attributes, entityBlueprint, entityProcess);
            };
            return entityInitializer;
        }
    }
}
