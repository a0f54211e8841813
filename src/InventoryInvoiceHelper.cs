/*
 * Turns cost definitions into InventoryCostData entries appended to the caller's scratchpad.
 * Neither method clears the scratchpad first, so several cost lists can be gathered into one
 * batch. InventoryInvoiceHelper<TEntity> then turns these entries into invoices.
 */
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
    public static class InventoryInvoiceHelper
    {
        public static void AccumulateInventoryCosts(Collection<InventoryCost> inventoryCosts, Collection<InventoryCostData> costDataScratchpad)
        {
            foreach (var inventoryCost in inventoryCosts)
            {
                var costData = new InventoryCostData(inventoryCost.InventoryID, inventoryCost.Amount, inventoryCost.InventoryLocationID,
                    inventoryCost.InventoryLocationType, extraCost: inventoryCost.ExtraCost);

                // Only a holding cost at a building records a per-team holding cost, keyed by the
                // location ID's value, with the cost's full amount.
                if (inventoryCost.IsHoldingCost && inventoryCost.InventoryLocationType == eInventoryLocationType.kBuilding)
                    costData.HoldingCostPerTeam.Add(inventoryCost.InventoryLocationID.Value, inventoryCost.Amount);

                costDataScratchpad.Add(costData);
            }
        }
        public static void AccumulateUpkeepCosts(Collection<UpkeepCost> upkeepCosts,
            Dictionary<UpkeepCost, UpkeepCostTimer> upkeepTimers, Collection<InventoryCostData> costDataScratchpad)
        {
            for (var i = 0; i < upkeepCosts.Count; i++)
            {
                var upkeepCost = upkeepCosts[i];
                // Nothing is added for an upkeep cost that has no timer, for a free first payment
                // whose timer is not yet initialized, or for a timer with no packs waiting.
                if (!upkeepTimers.TryGetValue(upkeepCost, out var upkeepTimer))
                    continue;

                if (!upkeepTimer.IsInitialized && upkeepCost.IsInitialCostFree)
                    continue;

                if (upkeepTimer.NumberOfPacksWaiting <= 0)
                    continue;

                // The waiting pack count goes into one of two slots, chosen by IsPerUnit, and the
                // other slot gets 0. With 3 packs waiting, a per-unit cost passes (0, 3) and any
                // other cost passes (3, 0).
                var costData = new InventoryCostData(upkeepCost.InventoryID, upkeepCost.Amount, upkeepCost.InventoryLocationID,
                    upkeepCost.InventoryLocationType, upkeepCost.IsPerUnit ? 0 : upkeepTimer.NumberOfPacksWaiting, upkeepCost.IsPerUnit ? upkeepTimer.NumberOfPacksWaiting : 0);

                costDataScratchpad.Add(costData);
            }
        }
    }
}
