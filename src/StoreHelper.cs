using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Reaches an entity's inventories through its Store component.
    /// </summary>
    public static class StoreHelper<TEntity>
        where TEntity : EntityType
    {
        /// <summary>
        /// False when the entity has no Store or its Store holds no inventory of this type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasInventoryForEntity(Entity<TEntity> entity, InventoryAttributes inventoryID)
        {
            return GetInventoryForEntity(entity, inventoryID) != null;
        }

        /// <summary>
        /// Null when the entity has no Store or no inventory of this type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Inventory GetInventoryForEntity(Entity<TEntity> entity, InventoryAttributes inventoryID)
        {
            Store<TEntity> store;
            if (inventoryID == null || !entity.TryGet(out store))
            {
                return null;
            }

            return store.InventoryManager.GetInventory(inventoryID);
        }

        /// <summary>
        /// Queues the transaction on the queue of its inventory; the store's owner applies queued
        /// transactions in order. Returns false when the entity has no Store or no queue for that
        /// inventory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddTransactionToInventory(Entity<TEntity> entity, Transaction<TEntity> transaction)
        {
            Store<TEntity> store;
            if (!entity.TryGet(out store))
            {
                return false;
            }

            TransactionQueue<TEntity> queue = store.TransactionManager.GetTransactionQueue(transaction.InventoryID);
            if (queue == null)
            {
                return false;
            }

            queue.Transactions.Enqueue(transaction);
            return true;
        }

        /// <summary>
        /// Gives the entity a Store if it has none and asks, through the broadcaster, for the
        /// inventory to be registered on it; the store's processor creates the inventory and its
        /// queue when the request is delivered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterInventory(Entity<TEntity> entity, InventoryCapacityAttributes inventory, IEventBroadcaster eventBroadcaster)
        {
            Store<TEntity> store;
            if (!entity.TryGet(out store))
            {
                entity.AttachComponent(Store<TEntity>.Reserve());
            }

            eventBroadcaster.Post(InventoryRegistrationRequestEvent.GetEvent((Entity<Sim>)(object)entity, inventory, ModificationOperation.Add));
        }
    }
}
