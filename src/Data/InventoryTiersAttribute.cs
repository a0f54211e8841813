/*
 * Ties one inventory, by reference, to its array of tiers; InventoryTiersCollectionAttributes
 * lists several of these for an entity blueprint.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class InventoryTiersAttribute : ObjectBase
    {
        [PropertyMetadata(true, "Inventory ID", "Tiers", "The inventory to apply tiers to.")]
        public Reference<InventoryAttributes> InventoryID { get; set; }

        [PropertyMetadata(true, "Tiers", "Tiers", "The available tiers.")]
        public InventoryTierAttribute[] Tiers { get; set; }
    }
}
