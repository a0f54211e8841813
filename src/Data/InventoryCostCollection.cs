using System.Runtime.CompilerServices;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Keyed by inventory type, so each inventory type can have at most one cost entry.
    /// </summary>
    public class InventoryCostCollection : KeyedCollection<InventoryAttributes, InventoryCost>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override InventoryAttributes GetKeyForItem(InventoryCost item)
        {
            // The key is read when the item is added; later changes to Inventory are not
            // reflected in the index.
            return item.Inventory;
        }
    }
}
