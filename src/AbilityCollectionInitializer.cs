using Carbon.Core.Entities;
using Carbon.Core.Factory;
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
        private static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint, EntityProcess<Sim, SimCreationPayload> entityProcess, IFrameController frameController)
        {
            // The cast assumes the blueprint element holds AbilityCollectionAttributes. Reserve
            // also broadcasts the attach event, which causes the processor to populate the
            // abilities.
            EntityComponentFactory<Sim>.AssignComponent(AbilityCollectionComponent.Reserve(((EntityBlueprintElement<AbilityCollectionAttributes>)attributes).Data, entity, entityProcess, frameController), entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializer<Sim> CreateInitializer(EntityProcess<Sim, SimCreationPayload> entityProcess, IFrameController frameController)
        {
            // Captures the process and frame controller so that the returned delegate matches the
            // three-argument initializer signature.
            return (entity, attributes, entityBlueprint) => Initializer(entity, attributes, entityBlueprint, entityProcess, frameController);
        }
    }
}
