/*
 * A per-entity store component that pairs the entity's inventories with one transaction queue per
 * inventory, both keyed by the same InventoryAttributes. StoreProcessor fills and drains them. The
 * static methods set up and tear down the shared inventory and queue pools around the component's
 * own pool registration.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The inventory of a simulation entity.
    /// </summary>
    public class Store<TEntity> : PooledComponentBase<TEntity, Store<TEntity>>, IInventoryOwner<TEntity>
        where TEntity : EntityType
    {
        /// <summary>
        /// Created once per store instance and kept across pool reuse; only their contents are
        /// cleared.
        /// </summary>
        public readonly InventoryManager<TEntity> InventoryManager;
        public readonly TransactionManager<TEntity> TransactionManager;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Store()
        {
            InventoryManager = new InventoryManager<TEntity>();
            TransactionManager = new TransactionManager<TEntity>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Empties both collections so that a reused store starts with no inventories and no
            // queues.
            InventoryManager.Inventories.Clear();
            TransactionManager.TransactionQueues.Clear();
        }

        #region Inventory Owner
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SupportsInventoryType(ref InventoryAttributes inventoryType)
        {
            return InventoryManager.ContainsInventory(inventoryType);
        }

        /// <summary>
        /// Ready once its changes are settled: no transaction waits in its queue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsInventoryReady(ref InventoryAttributes inventoryType)
        {
            TransactionQueue<TEntity> queue = TransactionManager.GetTransactionQueue(inventoryType);
            // An inventory with no queue at all also counts as ready.
            return InventoryManager.ContainsInventory(inventoryType) && (queue == null || queue.Count == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasResources(ref InventoryAttributes inventoryType)
        {
            Inventory inventory = InventoryManager.GetInventory(inventoryType);
            // False both when the inventory is missing and when it holds zero or less.
            return inventory != null && !inventory.IsEmpty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Inventory GetInventory(ref InventoryAttributes inventoryType)
        {
            return InventoryManager.GetInventory(inventoryType);
        }
        #endregion

        #region Static Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePooledComponentID(EntitySystem<TEntity> entitySystem, PoolManager componentPools)
        {
            // The pools are set up before the component ID is registered, and the transaction
            // pool's setup also restarts transaction IDs from 1.
            InventoryManager<TEntity>.InitializePool();
            TransactionManager<TEntity>.InitializePool();

            PooledComponentBase<TEntity, Store<TEntity>>.InitializePooledComponentID(entitySystem, componentPools);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPooledComponentID()
        {
            // Tears the pools down in the reverse of their setup order.
            TransactionManager<TEntity>.ShutdownPool();
            InventoryManager<TEntity>.ShutdownPool();
        }
        #endregion
    }
}
