/*
 * Checks, pays and refunds invoices for the inventory costs of TEntity entities.
 * InventoryInvoiceHelper first turns cost lists into InventoryCostData, and
 * GetInvoicesForInventoryCosts then turns that data into invoices. CanAfford checks those
 * invoices, and Pay or Refund settles them. The single-invoice overloads put their invoice into
 * the shared invoice scratchpad and run the list overload on it. Both scratchpads are static, so
 * one pair is shared by every call for the same TEntity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Network;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static partial class InventoryInvoiceHelper<TEntity> where TEntity : EntityType
    {
        /// <summary>
        /// The label is built from the class and field names. Static fields of a generic class
        /// exist once per closed TEntity type.
        /// </summary>
        private static readonly Collection<InventoryCostData> sInventoryCostDataScratchpad = new Collection<InventoryCostData>(
            $"{nameof(InventoryInvoiceHelper<TEntity>)}.{nameof(sInventoryCostDataScratchpad)}");

        private static readonly Collection<InventoryInvoice<TEntity>> sInventoryInvoiceScratchpad =
            new Collection<InventoryInvoice<TEntity>>($"{nameof(InventoryInvoiceHelper<TEntity>)}.{nameof(sInventoryInvoiceScratchpad)}");

        /// <summary>
        /// Checks the one invoice as a list of one, held in the shared invoice scratchpad. Scopes
        /// are taken on both scratchpads for the call.
        /// </summary>
        public static InventoryCostRequirementsCheckResult CanAfford(InventoryInvoice<TEntity> invoice, GameAttributes gameAttributes)
        {
            using var withScope = sInventoryCostDataScratchpad.WithScope();
            using var withScope1 = sInventoryInvoiceScratchpad.WithScope();
            sInventoryInvoiceScratchpad.Add(invoice);

            return CanAfford(sInventoryInvoiceScratchpad, gameAttributes);
        }

        public static InventoryCostRequirementsCheckResult CanAfford(
            Collection<InventoryInvoice<TEntity>> invoices, GameAttributes gameAttributes)
        {
            using var withScope2 = sInventoryCostDataScratchpad.WithScope();
            // Invoices are checked in order, and the first one that cannot be afforded ends the
            // check. An empty list yields Success.
            foreach (var invoice in invoices)
            {
                if (!CanAfford(invoice.Cost, invoice.InvoiceGenerator))
                    return InventoryCostRequirementsCheckResult.InsufficientResources;
            }

            return InventoryCostRequirementsCheckResult.Success;
        }

        public static bool CanAfford(InventoryCostData cost, Entity<TEntity> entity)
        {
            // A cost is affordable when either its main inventory quantity or its upkeep inventory
            // quantity can be paid. Both checks use the same location.
            return CanAfford(cost.InventoryId, cost.Quantity, entity, cost.InventoryLocationId, cost.InventoryLocationType) ||
                   CanAfford(cost.UpkeepInventoryId, cost.UpkeepQuantity, entity, cost.InventoryLocationId, cost.InventoryLocationType);
        }

        /// <summary>
        /// Replaces the shared invoice scratchpad's contents with this one invoice, then pays it.
        /// </summary>
        public static void Pay(InventoryInvoice<TEntity> invoice)
        {
            sInventoryInvoiceScratchpad.Clear();
            sInventoryInvoiceScratchpad.Add(invoice);

            Pay(sInventoryInvoiceScratchpad);
        }

        public static void Pay(Collection<InventoryInvoice<TEntity>> invoices)
        {
            // Invoices are settled from the last to the first.
            for (var i = invoices.Count - 1; i >= 0; i--)
            {
                var invoice = invoices[i];
                var cost = invoice.Cost;
                var invoiceGenerator = invoice.InvoiceGenerator;

                var wasPurchased = Pay(cost.InventoryId, cost.Quantity, invoiceGenerator, cost.InventoryLocationId, cost.InventoryLocationType);
                // The upkeep inventory is tried only when the main payment did not go through, so
                // wasPurchased reports whichever of the two succeeded.
                if (!wasPurchased)
                    wasPurchased = Pay(cost.UpkeepInventoryId, cost.UpkeepQuantity, invoiceGenerator, cost.InventoryLocationId, cost.InventoryLocationType);

                // A holding cost is recorded with the generator whenever the cost carries per-team
                // holding amounts, whatever wasPurchased is.
                if (invoice.Cost.HoldingCostPerTeam != null && invoice.Cost.HoldingCostPerTeam.Count > 0)
                    invoice.InvoiceGenerator.AddHoldingCost(invoice.InventoryID, invoice.Cost);

                // The callback, when set, learns whether payment went through and which entity
                // generated the invoice.
                if (invoice.OnPaymentAttempted != null)
                    invoice.OnPaymentAttempted(wasPurchased, invoiceGenerator);
            }
        }

        /// <summary>
        /// Replaces the shared invoice scratchpad's contents with this one invoice, then refunds
        /// it.
        /// </summary>
        public static void Refund(InventoryInvoice<TEntity> invoice, InventoryAttributes inventoryIDFilter = null)
        {
            sInventoryInvoiceScratchpad.Clear();
            sInventoryInvoiceScratchpad.Add(invoice);

            Refund(sInventoryInvoiceScratchpad, inventoryIDFilter);
        }

        public static void Refund(Collection<InventoryInvoice<TEntity>> invoices, InventoryAttributes inventoryIDFilter = null)
        {
            for (var i = invoices.Count - 1; i >= 0; i--)
            {
                var invoice = invoices[i];
                var cost = invoice.Cost;
                var invoiceGenerator = invoice.InvoiceGenerator;
                // The refund result names the inventory and the refund option that apply to this
                // invoice; the filter is compared against that result.
                var result = Refund(cost, invoiceGenerator);

                // With a filter, only invoices whose result names the filter's asset are refunded.
                if (inventoryIDFilter != null && result.InventoryId != inventoryIDFilter.AssetID)
                    continue;

                // Both handled options give back the main inventory quantity. kNormal also clears
                // the generator's holding cost, while kApplyHoldingCostInstead leaves it in place.
                // Any other option refunds nothing.
                switch (result.StatusEffect)
                {
                    case eInventoryCostRefundOption.kNormal:
                        Refund(cost.InventoryId, cost.Quantity, invoiceGenerator, cost.InventoryLocationId, cost.InventoryLocationType);
                        invoice.InvoiceGenerator.ClearHoldingCost(invoice.InventoryID, cost);
                        break;
                    case eInventoryCostRefundOption.kApplyHoldingCostInstead:
                        Refund(cost.InventoryId, cost.Quantity, invoiceGenerator, cost.InventoryLocationId, cost.InventoryLocationType);
                        break;
                }
            }
        }

        public static InventoryCostRequirementsCheckResult CostRequirementsMet(GameAttributes gameAttributes, Entity<TEntity> executingEntity,
            Entity<TEntity> issuingCommander, Collection<InventoryCost> inventoryCosts, Collection<InventoryInvoice<TEntity>> invoices)
        {
            // Clears the shared cost scratchpad and refills it from the cost definitions. The
            // invoices built from it go into the caller's collection.
            sInventoryCostDataScratchpad.Clear();
            InventoryInvoiceHelper.AccumulateInventoryCosts(inventoryCosts, sInventoryCostDataScratchpad);

            return CostRequirementsMet(gameAttributes, executingEntity, issuingCommander, sInventoryCostDataScratchpad, invoices);
        }

        public static InventoryCostRequirementsCheckResult CostRequirementsMet(GameAttributes gameAttributes, Entity<TEntity> executingEntity,
            Entity<TEntity> issuingCommander, Collection<InventoryCostData> inventoryCosts)
        {
            // The invoices are built in the shared invoice scratchpad, so the caller receives only
            // the result of the check.
            using var withScope = sInventoryInvoiceScratchpad.WithScope();
            return CostRequirementsMet(gameAttributes, executingEntity, issuingCommander, inventoryCosts, sInventoryInvoiceScratchpad);
        }

        public static InventoryCostRequirementsCheckResult CostRequirementsMet(GameAttributes gameAttributes, Entity<TEntity> executingEntity,
            Entity<TEntity> issuingCommander, Collection<InventoryCostData> inventoryCosts, Collection<InventoryInvoice<TEntity>> invoices)
        {
            // With no costs, the invoices are left untouched and the check succeeds.
            if (inventoryCosts.Count <= 0)
                return InventoryCostRequirementsCheckResult.Success;

            // The invoices are filled first and then checked together.
            GetInvoicesForInventoryCosts(inventoryCosts, executingEntity, issuingCommander, invoices);

            return CanAfford(invoices, gameAttributes);
        }

        public static void GetInvoicesForInventoryCosts(Collection<InventoryCost> inventoryCosts, Entity<TEntity> executingEntity,
            Entity<TEntity> issuingCommander, Collection<InventoryInvoice<TEntity>> invoices)
        {
            // The cost data is gathered within a scope on the shared cost scratchpad.
            using var withScope = sInventoryCostDataScratchpad.WithScope();
            InventoryInvoiceHelper.AccumulateInventoryCosts(inventoryCosts, sInventoryCostDataScratchpad);

            GetInvoicesForInventoryCosts(sInventoryCostDataScratchpad, executingEntity, issuingCommander, invoices);
        }

        public static void GetInvoicesForUpkeepCosts(Collection<UpkeepCost> upkeepCosts,
            Dictionary<UpkeepCost, UpkeepCostTimer> upkeepTimers, Entity<TEntity> executingEntity,
            Entity<TEntity> issuingCommander, Collection<InventoryInvoice<TEntity>> invoices)
        {
            // Starts from an empty cost scratchpad, so only this call's upkeep entries are turned
            // into invoices.
            sInventoryCostDataScratchpad.Clear();

            InventoryInvoiceHelper.AccumulateUpkeepCosts(upkeepCosts, upkeepTimers, sInventoryCostDataScratchpad);

            GetInvoicesForInventoryCosts(sInventoryCostDataScratchpad, executingEntity, issuingCommander, invoices);
        }
    }
}
