/*
 * Blueprint initializer that attaches a pooled CamouflageProviderComponent to the entity, holding
 * the blueprint element's attributes.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Simulation.Data;

    public static class CamouflageProviderInitializer
    {
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            // The as cast yields null when the element is not CamouflageProviderAttributes, and
            // that null is stored as the component's attributes.
            CamouflageProviderComponent camouflageProviderComponent = CamouflageProviderComponent.Reserve(attributes as CamouflageProviderAttributes);
            entity.AddComponent<Sim, CamouflageProviderComponent>(CamouflageProviderComponent.ComponentID, camouflageProviderComponent);
        }
    }
}
