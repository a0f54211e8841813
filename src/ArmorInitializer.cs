/*
 * Entity initializer that adds an armor component reserved with the blueprint element, cast to
 * armor attributes.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class ArmorInitializer
    {
        #region Initialization
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            entity.AddComponent(ArmorComponent.Reserve((ArmorAttributes)attributes));
        }
        #endregion
    }
}
