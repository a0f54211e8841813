using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public partial class StoreProcessor : SimProcessorBase
    {
        private static readonly Name sEntityLabel = new Name("Entity");

        private static readonly Name sInventoryIDLabel = new Name("InventoryID");

        private static readonly Name sInventoryAmountLabel = new Name("InventoryAmount");

        private static Collection<Entity<Sim>> sTargetEntityCollection;

        private const int kExpecedInventories = 5;

        private readonly System.Collections.Generic.Queue<InventoryCapacityAttributes> mDeregistrationQueue;

        /// <summary>
        /// Cached delegate, so each step's iteration does not allocate a new one.
        /// </summary>
        private readonly System.Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessTransactionsDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StoreProcessor()
        {
            mProcessTransactionsDelegate = ProcessTransactions;
        }

        #region Chain-related Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            // Only entities carrying a Store are visited.
            entityProcess.EntitySystem.Query().HasAll<Store<Sim>>().Do(mProcessTransactionsDelegate, entityProcess, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Store<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            entityProcess.AddHandler<SetInventoryValueEvent>(OnSetInventoryValueEvent);
            entityProcess.AddHandler<BuffCalculatedEvent<Sim>>(OnBuffCalculatedEvent);
            entityProcess.AddHandler<InventoryRegistrationRequestEvent>(OnInventoryRegistrationRequestEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Must unregister the same handlers registered in OnInitialize, or the processor stays
            // attached to the simulation.
            entityProcess.RemoveHandler<SetInventoryValueEvent>(OnSetInventoryValueEvent);
            entityProcess.RemoveHandler<BuffCalculatedEvent<Sim>>(OnBuffCalculatedEvent);
            entityProcess.RemoveHandler<InventoryRegistrationRequestEvent>(OnInventoryRegistrationRequestEvent);
            Store<Sim>.ShutdownPooledComponentID();
        }
        #endregion

        #region Private Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTransactions(
            Entity<Sim> entity,
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            Store<Sim> targetEntityStore;
            if (!entity.TryGet(out targetEntityStore))
            {
                return;
            }

            InventoryManager<Sim> inventoryManager = targetEntityStore.InventoryManager;
            TransactionManager<Sim> transactionManager = targetEntityStore.TransactionManager;

            // Process the transaction queue for each inventory in the entity.
            // Since queues are pooled, we cannot have a default empty queue on instantiation, because it
            // would immediately be removed and put in the pool.
            // As a result, we need to register for when inventories get added, and (re)created the
            // respective transaction queue. :)
            for (int i = 0; i < inventoryManager.Inventories.Count; ++i)
            {
                InventoryAttributes inventoryID = inventoryManager.Inventories.Keys[i];
                Inventory inventory = inventoryManager.Inventories.Values[i];

                // An inventory with no queue, or a null entry, is logged and skipped, so its
                // queued changes stay until a later step.
                if (inventory == null)
                {
                    K.LogError($"Inventory {inventoryID} in {entity} is null! This is probably a configuration error!");
                    continue;
                }

                TransactionQueue<Sim> queue;
                if (!transactionManager.TransactionQueues.TryGetValue(inventoryID, out queue))
                {
                    K.LogError(
                        $"Transaction Queue for Inventory '{inventoryID}' in {entity} is null! This is probably a configuration error!");
                    continue;
                }

                if (queue == null)
                {
                    K.LogError($"Transaction Queue for Inventory {inventoryID} in {entity} is null! This is probably a configuration error!");
                    continue;
                }

                ProcessTransactionsForInventoryID(entity, targetEntityStore, inventoryID, queue, entityProcess, consistencyRecord);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTransactionsForInventoryID(
            Entity<Sim> entity,
            Store<Sim> store,
            InventoryAttributes inventoryID,
            TransactionQueue<Sim> queue,
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            InventoryManager<Sim> inventoryManager = store.InventoryManager;

            // The inventory is looked up by key again, so the key must still be present in the
            // inventory collection.
            Inventory inventory = inventoryManager.Inventories.GetValue(inventoryID);
            KAssert.IsNotNull(inventory);

            // If we have transactions, then let's process them.
            while (queue.Count > 0)
            {
                Transaction<Sim> transaction = queue.Transactions.Dequeue();
                ApplyTransactionToInventory(
                    entity,
                    inventory,
                    transaction,
                    entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuffCalculatedEvent(BuffCalculatedEvent<Sim> ev)
        {
        }

        #region Registration Events
        /// <summary>
        /// Creates the inventory and its queue together under the same key, and fills the new
        /// inventory with its starting amount. Skipping either makes ProcessTransactions log an
        /// error for that inventory every step. A Remove request takes both away again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnInventoryRegistrationRequestEvent(InventoryRegistrationRequestEvent ev)
        {
            InventoryCapacityAttributes inventoryCapacityAttributes = ev.InventoryToRegister;
            // Capacity attributes without an inventory leave the entity with neither an inventory
            // nor a queue.
            InventoryAttributes inventoryAttributesToCreate = inventoryCapacityAttributes?.Inventory.Target;
            if (inventoryAttributesToCreate == null)
            {
                K.LogWarning($"InventoryCapacityAttributes {inventoryCapacityAttributes} name no inventory!");
                return;
            }

            Entity<Sim> receiving = ev.Entity;

            Store<Sim> store;
            if (!receiving.TryGet(out store))
            {
                K.LogWarning($"{receiving} has no StoreComponent!");
            }
            else if (ev.Operator == ModificationOperation.Remove)
            {
                store.InventoryManager.RemoveInventory(inventoryAttributesToCreate);
                store.TransactionManager.RemoveTransactionQueue(inventoryAttributesToCreate);
            }
            else
            {
                store.InventoryManager.AddInventory(inventoryCapacityAttributes);
                store.InventoryManager.GetInventory(inventoryAttributesToCreate).SetCurrentAmount(inventoryCapacityAttributes.StartingAmount);
                store.TransactionManager.AddTransactionQueue(inventoryAttributesToCreate, TransactionManager<Sim>.ReserveTransactionQueue());
            }
        }
        #endregion

        #region Transaction Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSetInventoryValueEvent(SetInventoryValueEvent ev)
        {
            // Events are delivered as they are posted inside the simulation's step, so the Set is
            // queued and applied with the entity's other transactions in ProcessTransactions.
            Entity<Sim> receiving = ev.Entity;

            Store<Sim> storeComponent;
            if (!receiving.TryGet(out storeComponent))
            {
                return;
            }

            Inventory inventory = storeComponent.InventoryManager.GetInventory(ev.InventoryID);
            // Events naming an inventory the entity lacks are dropped without any log.
            if (inventory != null)
            {
                StoreHelper<Sim>.AddTransactionToInventory(receiving, new Transaction<Sim>(ev.InventoryID, ev.Amount, TransactionOperator.Set));
            }
        }
        #endregion

        /// <summary>
        /// Set writes directly with only the upper cap. Append and Remove are applied in the
        /// inventory's transaction handling mode; this version has no modification validator, so
        /// every change is authorized.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyTransactionToInventory(
            Entity<Sim> receivingEntity,
            Inventory inventory,
            Transaction<Sim> transaction,
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            TransactionOperator transactionOperator = transaction.Operator;
            Real amount = transaction.Amount;

            switch (transactionOperator)
            {
                case TransactionOperator.Set:
                    inventory.SetCurrentAmount(amount);
                    break;

                case TransactionOperator.Append:
                case TransactionOperator.Remove:
                {
                    switch (inventory.TransactionHandlingMode)
                    {
                        // Ignore mode clamps the transaction amount itself to ActiveCap, not the
                        // resulting total. Adding 150 with a cap of 100 to an amount of 80 gives
                        // 180.
                        case TransactionHandlingMode.Ignore:
                            Real chaff; // Not actually used in this operation.
                            Real modifiedAmount = inventory.GetCappedAmount(amount, out chaff);
                            amount = transactionOperator == TransactionOperator.Remove ? -modifiedAmount : modifiedAmount;
                            break;

                        // Normal mode applies the full signed amount.
                        case TransactionHandlingMode.Normal:
                            amount = transactionOperator == TransactionOperator.Remove ? -amount : amount;
                            break;

                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }

                    // OverrideCurrentAmount skips both the cap and the minimum, so Append and
                    // Remove can leave the amount outside those bounds.
                    inventory.OverrideCurrentAmount(inventory.CurrentAmount + amount);
                    break;
                }

                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        #endregion
    }
}
