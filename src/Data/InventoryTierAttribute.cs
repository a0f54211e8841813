/*
 * One tier stored in InventoryTiersAttribute.Tiers: a name, a required count, and first and
 * recurring activation actions, each paired with an undo flag.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    public class InventoryTierAttribute
    {
        public string TierName { get; set; }
        public Real RequiredCount { get; set; }

        public bool UndoFirstActivation { get; set; }
        public Reference<ActionProviderBase> OnFirstActivation { get; set; }

        public bool UndoRecurringActivation { get; set; }
        public Reference<ActionProviderBase> OnRecurringActivation { get; set; }
    }
}
