using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Memory;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps one Inventory per InventoryAttributes key for an entity. Inventories come from a
    /// static pool shared by every manager of the same TEntity.
    /// </summary>
    public class InventoryManager<TEntity>
        where TEntity : EntityType
    {
        #region Fields
        public const int kInventoriesPerEntity = 4;

        // Size the pool to hold enough inventories for quite a few entities.
        public const int kInventoryPoolSize = 9600;
        /// <summary>
        /// Number of extra inventories the pool adds each time it runs out.
        /// </summary>
        public const int kInventoryPoolGrowth = 2400;

        /// <summary>
        /// A stack pool of Inventories that have been created, but aren't in use at the moment.
        /// Using a stack-based approach enables the most-recently-used inventories to be spread out
        /// throughout the process, rather than always recycling the same ones over and over.
        /// </summary>
        private static StackPool<Inventory> sInventoryPool;

        private readonly SortedCollection<InventoryAttributes, Inventory> mInventories;
        public SortedCollection<InventoryAttributes, Inventory> Inventories
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mInventories; }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InventoryManager()
        {
            mInventories = new SortedCollection<InventoryAttributes, Inventory>(kInventoriesPerEntity, MemoryTag.Simulation);
        }

        #region Adding/Removing to Collection
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddInventory(InventoryCapacityAttributes capacityAttributes)
        {
            Inventory inventory = ReserveInventory(capacityAttributes);
            // Adding is keyed by the inventory's own attributes, so a matching transaction queue
            // has to be registered under the same key separately.
            AddInventory(inventory);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddInventory(Inventory inventory)
        {
            mInventories.Add(inventory.Attributes.Inventory.Value, inventory);
        }

        /// <summary>
        /// Only removes the entry; the inventory is not given back to the pool here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveInventory(InventoryAttributes id)
        {
            return mInventories.Remove(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsInventory(InventoryAttributes id)
        {
            return mInventories.ContainsKey(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Inventory GetInventory(InventoryAttributes id)
        {
            Inventory inventory;
            return mInventories.TryGetValue(id, out inventory)
                ? inventory
                : null;
        }
        #endregion

        #region Object Pooling
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool()
        {
            // Must run before any ReserveInventory call, since the pool field is null until then
            // and again after ShutdownPool.
            sInventoryPool = new StackPool<Inventory>(
                "InventoryManager<TEntity>.sInventoryPool",
                () => new Inventory(),
                kInventoryPoolSize,
                kInventoryPoolGrowth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            // The pool is the process's: where several simulations run in one process (peers
            // of one game), the first to shut down has cleared it already.
            sInventoryPool?.Clear();
            sInventoryPool = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Inventory ReserveInventory(InventoryCapacityAttributes capacityAttributes)
        {
            // The pool hands out recycled objects, so OnReserve has to run before the inventory is
            // used.
            Inventory inventory = sInventoryPool.Reserve();
            inventory.OnReserve(capacityAttributes);
            return inventory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseInventory(Inventory inventory)
        {
            sInventoryPool.Release(inventory);
        }
        #endregion
    }
}
