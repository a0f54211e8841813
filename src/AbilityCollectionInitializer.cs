using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Builds the blueprint initializer that attaches an AbilityCollectionComponent to each new
    /// entity.
    /// </summary>
    public static class AbilityCollectionInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The cast assumes the blueprint element is AbilityCollectionAttributes. Reserve
            // attaches the component and posts the attach event, which causes the processor to
            // populate the abilities.
            entity.AttachComponent(AbilityCollectionComponent.Reserve((AbilityCollectionAttributes)attributes, entity, entityProcess));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Captures the process so that the returned delegate matches the three-argument
            // initializer signature.
            return (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, entityProcess);
        }
    }
}
