using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using System;

namespace Carbon.Simulation
{
    public static class TierTechInitializer
    {
        [Invasive]
        [Obsolete("This method should only be called internally.")]
        public static void Initializer(Entity<Sim>          entity,
                                       EntityBlueprintElement attributes,
                                       EntityBlueprint       entityBlueprint)
        {
            TierComponent tierComponent = entity.TierComp;
            // Entities without a tier component are skipped.
            if (tierComponent == null)
                return;

            // Every entity starts at level zero; only the enabled flag comes from the tech
            // component.
            int startingLevel = 0;
            bool globalTierLevel = tierComponent.TierTechComC.StartsEnabled;

            tierComponent.TreeHolderComC.Init(globalTierLevel, startingLevel);
        }
    }
}
