/*
 * Pooled invoices that say which entity pays which inventory costs. CreateInvoices groups a list
 * of costs by payer in a static dictionary whose cost lists come from a static stack, then
 * reserves one invoice per payer holding a clone of that payer's list and returns the scratch
 * lists to the stack. InitializePool must run before Reserve, Clone or Release, since they use the
 * static pool it makes; Release hands invoices back and empties the list given. The scratch state
 * is static, one set per TEntity type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class InventoryInvoice<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// Start size of the invoice pool and of the payer-to-costs dictionary; one entity payer
        /// and one commander payer make two entries in a call.
        /// </summary>
        public const int kInvoiceCollectionInitialCapacity = 2;
        public const int kExpectedInvoiceCostCount = 4;
        /// <summary>
        /// Together with the expected costs per invoice this sizes the scratch stack: 4 × 100 = 400
        /// cost lists made by InitializePool.
        /// </summary>
        public const int kExpectedInvoicesPerTick = 100;

        /// <summary>
        /// The entity whose inventories pay; Costs lists what each inventory is charged.
        /// </summary>
        public Entity<TEntity> Recipient;
        public Collection<InventoryCostData> Costs;

        #region Scratchpad

        /// <summary>
        /// Holds each payer's costs only while CreateInvoices runs; it is empty between calls.
        /// </summary>
        private static readonly Dictionary<Entity<TEntity>, Collection<InventoryCostData>> sEntityToCostsScratchpad = new Dictionary<Entity<TEntity>, Collection<InventoryCostData>>(kInvoiceCollectionInitialCapacity);
        private static readonly Stack<Collection<InventoryCostData>> sAvailableInventoryCostCollectionsScratchpad = new Stack<Collection<InventoryCostData>>(kExpectedInvoiceCostCount * kExpectedInvoicesPerTick);

        #endregion

        #region Pool

        /// <summary>
        /// Null until InitializePool runs and again after ShutdownPool.
        /// </summary>
        private static Core.Pooling.StackPool<InventoryInvoice<TEntity>> sPooledInvoices;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool()
        {
            sPooledInvoices = new Core.Pooling.StackPool<InventoryInvoice<TEntity>>(kInvoiceCollectionInitialCapacity);
            // The pool is given Clear as its per-invoice reset, which nulls Recipient and Costs.
            sPooledInvoices.Register(x => x.Clear());
            // The cost scratch collections are made up front, to the size the stack is given.
            while (sAvailableInventoryCostCollectionsScratchpad.Count < kExpectedInvoiceCostCount * kExpectedInvoicesPerTick)
            {
                sAvailableInventoryCostCollectionsScratchpad.Push(new Collection<InventoryCostData>(kExpectedInvoiceCostCount));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            sPooledInvoices = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryInvoice<TEntity> Reserve(Entity<TEntity> recipient, Collection<InventoryCostData> costs)
        {
            var invoice = sPooledInvoices.Reserve();
            invoice.Recipient = recipient;
            invoice.Costs = costs;
            // Both checks are Conditional("DEBUG"), so these calls are dropped from builds without
            // that symbol.
            AssertThatCostRecipientsAreSame(invoice);
            AssertNoDuplicateInventoryTypes(invoice);
            return invoice;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryInvoice<TEntity> Clone(InventoryInvoice<TEntity> invoice)
        {
            var newInvoice = sPooledInvoices.Reserve();
            newInvoice.Recipient = invoice.Recipient;
            newInvoice.Costs = invoice.Costs.Clone();
            return newInvoice;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Release(Collection<InventoryInvoice<TEntity>> invoices)
        {
            // Each invoice is handed back to the pool, then the list is emptied so it no longer
            // refers to them.
            foreach (var invoice in invoices.Items)
            {
                sPooledInvoices.Release(invoice);
            }

            invoices.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Copy(Collection<InventoryInvoice<TEntity>> newList, Collection<InventoryInvoice<TEntity>> originalList)
        {
            // Appends a clone of each invoice in order; newList is not cleared first, so its
            // existing entries stay ahead of the copies.
            for (var i = 0; i < originalList.Count; i++)
            {
                newList.Add(Clone(originalList[i]));
            }
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // The cost checksums are combined with XOR, so their order does not change the result;
            // two costs with equal checksums cancel each other.
            int hash = Recipient.GetHashCode();

            for (var i = 0; i < Costs.Count; i++)
            {
                var inventoryCostData = Costs[i];
                hash ^= inventoryCostData.GetChecksum();
            }

            return hash;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertThatCostRecipientsAreSame(InventoryInvoice<TEntity> invoice)
        {
            for (var i = 0; i < invoice.Costs.Count; i++)
            {
                var cost = invoice.Costs[i];
                // One invoice holds costs of one kind of payer: all entity costs or all commander
                // costs.
                Debug.Assert(cost.Recipient == invoice.Costs[0].Recipient);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertNoDuplicateInventoryTypes(InventoryInvoice<TEntity> invoice)
        {
            // Each pair is compared once, j below i: three costs check (1,0), (2,0) and (2,1).
            for (var i = 1; i < invoice.Costs.Count; i++)
            {
                for (var j = 0; j < i; j++)
                {
                    var invoice1 = invoice.Costs[i];
                    var invoice2 = invoice.Costs[j];
                    Debug.Assert(invoice1.Inventory != invoice2.Inventory);
                }
            }
        }

        /// <summary>
        /// Entity costs go to recipientEntity; commander costs go to recipientCommander. Each payer
        /// gets one invoice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateInvoices(
            Entity<TEntity> recipientEntity,
            Entity<TEntity> recipientCommander,
            Collection<InventoryCostData> costs,
            Collection<InventoryInvoice<TEntity>> invoicesToPopulate)
        {
            // Counts every cost, so the assert after the loop only requires costs to be non-empty.
            int numCostsWithRecipient = 0;
            for (int costIndex = 0; costIndex < costs.Count; ++costIndex)
            {
                InventoryCostData cost = costs[costIndex];
                Collection<InventoryCostData> collection;
                // Example: costs [entity A, commander B, entity C] give two lists, A and C under
                // recipientEntity and B under recipientCommander; when both arguments are the same
                // entity all three share one list and so one invoice.
                if (cost.Recipient == CostRecipient.Entity)
                {
                    if (sEntityToCostsScratchpad.TryGetValue(recipientEntity, out collection))
                    {
                        collection.Add(cost);
                    }
                    else
                    {
                        Debug.Assert(sAvailableInventoryCostCollectionsScratchpad.Count > 0, "NOT ENOUGH CAPACITY OF INVOICE RECORDS");
                        // When the stack has run dry a new list is made; it is pushed back with
                        // the others at the end, so the stack grows by one.
                        collection = sAvailableInventoryCostCollectionsScratchpad.Count > 0
                            ? sAvailableInventoryCostCollectionsScratchpad.Pop()
                            : new Collection<InventoryCostData>(kExpectedInvoiceCostCount);
                        collection.Add(cost);
                        sEntityToCostsScratchpad.Add(recipientEntity, collection);
                    }
                }
                else
                {
                    // Commander-level costs are paid by the commander; only debug builds check
                    // that there is one.
                    Debug.Assert(recipientCommander.IsValid);
                    Entity<TEntity> sharingEntity = recipientCommander;
                    if (sEntityToCostsScratchpad.TryGetValue(sharingEntity, out var sharingEntityCosts))
                    {
                        sharingEntityCosts.Add(cost);
                    }
                    else
                    {
                        Debug.Assert(sAvailableInventoryCostCollectionsScratchpad.Count > 0, "NOT ENOUGH CAPACITY OF INVOICE RECORDS");
                        Collection<InventoryCostData> sensorCollection = sAvailableInventoryCostCollectionsScratchpad.Count > 0
                            ? sAvailableInventoryCostCollectionsScratchpad.Pop()
                            : new Collection<InventoryCostData>(kExpectedInvoiceCostCount);
                        sensorCollection.Add(cost);
                        sEntityToCostsScratchpad.Add(sharingEntity, sensorCollection);
                    }
                }

                numCostsWithRecipient++;
            }

            Debug.Assert(numCostsWithRecipient > 0);

            foreach (var kvp in sEntityToCostsScratchpad)
            {
                Entity<TEntity> recipient = kvp.Key;
                Collection<InventoryCostData> expenses = kvp.Value;
                // Each invoice gets a clone of its scratch list because the scratch list is
                // cleared and reused right after.
                var invoice = Reserve(recipient, expenses.Clone());
                invoicesToPopulate.Add(invoice);
            }

            // Remove all the collections stored in the scratchpad and make them available again
            foreach (var entry in sEntityToCostsScratchpad)
            {
                var costCollection = entry.Value;
                costCollection.Clear();
                sAvailableInventoryCostCollectionsScratchpad.Push(costCollection);
            }

            // Emptying the dictionary leaves it ready for the next call; the lists it held are
            // already back on the stack.
            sEntityToCostsScratchpad.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Nulling both fields drops the references a pooled invoice would otherwise keep.
            Recipient = null;
            Costs = null;
        }
    }
}
