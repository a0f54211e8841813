/*
 * Lets an entity blueprint carry several tiered inventories, each as a reference to an
 * InventoryTiersAttribute that pairs an inventory with its tiers.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class InventoryTiersCollectionAttributes : EntityBlueprintElement
    {
        public InventoryTiersCollectionAttributes() : base() { }

        [PropertyMetadata(true, "Tiered Inventories", "Tiers", "The collection of inventories and the tiers to apply to each.")]
        public Reference<InventoryTiersAttribute>[] TieredInventories { get; set; }
    }
}
