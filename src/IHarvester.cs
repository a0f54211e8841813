using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the harvest states ask of a harvester: whether it is loaded into its node (stands at
    /// the node it is assigned to), to take resources from a node and to stop taking them.
    /// </summary>
    public interface IHarvester<TEntity> where TEntity : EntityType
    {
        bool IsLoaded { get; }

        void CancelHarvester();

        void StartHarvesting(Entity<TEntity> resourceNode, InventoryAttributes resourceType, Inventory depositInventory);
    }
}
