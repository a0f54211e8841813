using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An entity's inventories as a harvester takes from them: which resources it holds, whether
    /// one can be taken from now and whether any is left. The type is passed by reference as the
    /// owner may answer for the inventory that stands for it.
    /// </summary>
    public interface IInventoryOwner<TEntity> where TEntity : EntityType
    {
        bool SupportsInventoryType(ref InventoryAttributes inventoryType);

        bool IsInventoryReady(ref InventoryAttributes inventoryType);

        bool HasResources(ref InventoryAttributes inventoryType);

        Inventory GetInventory(ref InventoryAttributes inventoryType);
    }
}
