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

        private IEventBroadcaster mEventBroadcaster;

        /// <summary>
        /// Cached delegate, so each step's iteration does not allocate a new one.
        /// </summary>
        private readonly System.Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessTransactionsDelegate;

        #region Chain-related Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            // Visits every active entity; entities without a Store are skipped in
            // ProcessTransactions.
            Sim<SimContext>.Instance.Simulation.ActiveEntitySystem.Iterate(
                mProcessTransactionsDelegate,
                entityProcess,
                consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster.RegisterListener<SetInventoryValueEvent, StoreProcessor>(OnSetInventoryValueEvent);
            mEventBroadcaster.RegisterListener<BuffCalculatedEvent<Sim>, StoreProcessor>(OnBuffCalculatedEvent);
            mEventBroadcaster.RegisterListener<InventoryRegistrationRequestEvent, StoreProcessor>(OnInventoryRegistrationRequestEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Must unregister the same handlers registered in OnInitialize, or the processor stays
            // attached to the broadcaster.
            mEventBroadcaster.UnregisterListener<SetInventoryValueEvent, StoreProcessor>(OnSetInventoryValueEvent);
            mEventBroadcaster.UnregisterListener<BuffCalculatedEvent<Sim>, StoreProcessor>(OnBuffCalculatedEvent);
            mEventBroadcaster.UnregisterListener<InventoryRegistrationRequestEvent, StoreProcessor>(OnInventoryRegistrationRequestEvent);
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
                        $"Transaction Queue for Inventory '{inventoryID.Identifier}' in {entity} is null! This is probably a configuration error!");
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
        /// Creates the inventory and its queue together under the same key. Skipping either makes
        /// ProcessTransactions log an error for that inventory every step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnInventoryRegistrationRequestEvent(InventoryRegistrationRequestEvent ev)
        {
            InventoryAttributes inventoryAttributesToCreate = ev.InventoryAttributes;
            // Unknown capacity attributes leave the entity with neither an inventory nor a queue.
            InventoryCapacityAttributes? inventoryCapacityAttributes = DataModelManager.InventoryCapacityAttributesTable.GetByID(inventoryAttributesToCreate.CapacityAttributesID);
            if (!inventoryCapacityAttributes.HasValue)
            {
                K.LogWarning($"InventoryCapacityAttributes {inventoryAttributesToCreate.CapacityAttributesID.Identifier} not found!");
                return;
            }

            Entity<Sim> receiving = ev.RequestingEntity;

            Store<Sim> store;
            if (receiving.TryGet(out store))
            {
                store.InventoryManager.AddInventory(inventoryCapacityAttributes.Value);
                store.TransactionManager.AddTransactionQueue(inventoryAttributesToCreate, TransactionManager<Sim>.ReserveTransactionQueue());
            }
            else
            {
                K.LogWarning($"{receiving} has no StoreComponent!");
            }
        }
        #endregion

        #region Transaction Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSetInventoryValueEvent(SetInventoryValueEvent ev)
        {
            // Only process this event in the first half of the Sim step.
            // This actually ends up being important in producing deterministic transactions.
            ISimulation simulation = Sim<SimContext>.Instance.Simulation;
            if (!(simulation.ExecutionPhase == EntityUpdatePhase.Phase1 && simulation.ActiveEntity == Entity))
            {
                return;
            }

            Entity<Sim> receiving = ev.ReceivingEntity;

            Store<Sim> storeComponent;
            if (!receiving.TryGet(out storeComponent))
            {
                return;
            }

            Inventory inventory = storeComponent.InventoryManager.GetInventory(ev.InventoryID);
            // Events naming an inventory the entity lacks are dropped without any log.
            if (inventory != null)
            {
                storeComponent.TransactionManager.AddTransaction(new Transaction<Sim>(ev.InventoryID, ev.Amount, TransactionOperator.Set));
            }
        }
        #endregion

        /// <summary>
        /// Set writes directly with only the upper cap. Append and Remove from another entity are
        /// validated and reported first, and in Phase2 they stop after that report without changing
        /// the amount.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyTransactionToInventory(
            Entity<Sim> receivingEntity,
            Inventory inventory,
            Transaction<Sim> transaction,
            EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var simulation = (Simulation<SimContext>)entityProcess.ISimulation;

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
                    bool modificationAuthorized = true;

                    // Changes made by the entity to itself skip validation and are always
                    // authorized.
                    if (transaction.SourceEntity != receivingEntity)
                    {
                        SimRequirementValidator requirementValidator = simulation.RequirementValidator;
                        Real originalAmount = inventory.CurrentAmount;
                        modificationAuthorized = requirementValidator.ValidateModification(receivingEntity, originalAmount, amount, transactionOperator);

                        BroadcastInventoryModifierAttemptEvent(new InventoryModifierAttemptEvent(
                            receivingEntity,
                            transaction.SourceEntity,
                            mEventBroadcaster,
                            originalAmount,
                            amount,
                            transactionOperator,
                            modificationAuthorized));

                        // In Phase2 only the attempt event is sent and nothing is applied, so the
                        // dequeued transaction is dropped.
                        if (simulation.ExecutionPhase == EntityUpdatePhase.Phase2)
                        {
                            return;
                        }
                    }

                    switch (inventory.TransactionHandlingMode)
                    {
                        // Ignore mode clamps the transaction amount itself to ActiveCap, not the
                        // resulting total. Adding 150 with a cap of 100 to an amount of 80 gives
                        // 180.
                        case TransactionHandlingMode.Ignore:
                            Real chaff; // Not actually used in this operation.
                            Real modifiedAmount = inventory.GetCappedAmount(amount, out chaff);
                            amount = modificationAuthorized
                                ? transactionOperator == TransactionOperator.Remove ? -modifiedAmount : modifiedAmount
                                : Real.Zero;
                            break;

                        // Cap mode applies the full signed amount. An unauthorized change becomes
                        // zero in either mode.
                        case TransactionHandlingMode.Cap:
                            amount = modificationAuthorized
                                ? transactionOperator == TransactionOperator.Remove ? -amount : amount
                                : Real.Zero;
                            break;

                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }

                    // The remainder is only reported for authorized changes from another entity,
                    // and it equals the new total after the change.
                    Real remainder = transaction.SourceEntity != receivingEntity && modificationAuthorized
                        ? amount + inventory.CurrentAmount
                        : Real.Zero;

                    // OverrideCurrentAmount skips both the cap and the minimum, so Append and
                    // Remove can leave the amount outside those bounds.
                    inventory.OverrideCurrentAmount(inventory.CurrentAmount + amount);

                    // Transactions may throw an event when they are done.
                    Event transactionCompleteEvent = new ReceiveInventoryTransactionEvent<Sim>(
                                     inventory.Attributes.GeneratorProcessor,
                                     receivingEntity,
                                     mEventBroadcaster,
                                     transaction.InventoryID,
                                     inventory.CurrentAmount,
                                     transactionOperator,
                                     transaction.TransactionID,
                                     transaction.SourceEntity,
                                     remainder,
                                     modificationAuthorized);

                    mEventBroadcaster.BroadcastEvent(transactionCompleteEvent);

                    break;
                }

                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        #endregion
    }
}
