/*
 * One cost against an inventory: the inventory attributes, read-only, an amount, who pays it, and
 * the transaction operator to apply.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public interface IInventoryCost
    {
         InventoryAttributes Inventory { get; }
         int Amount { get; set; }
         CostRecipient Recipient { get; set; }
         TransactionOperator Operator { get; set; }
    }
}
