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
            TierTechComponent<Sim> tierComponent = entity.AttachComponent(TierTechComponent<Sim>.Reserve((Data.TierTechAttributes)attributes));
            // Entities without a tier component are skipped.
            if (tierComponent == null)
                return;

            // Every entity starts at level zero, on the default tier, and is not upgrading; the
            // tier processor raises it to the highest tier its techs satisfy once it is made.
            int startingLevel = 0;
            tierComponent.IsUpgrading = false;

            tierComponent.CurrentTier = startingLevel == TierTech.Default.TierLevel ? TierTech.Default : null;
        }
    }
}
