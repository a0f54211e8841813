/*
 * Holds the editable settings of a per-player stat driven by inventory transactions: the inventory
 * to watch and the transaction operator that counts toward the stat. Both setters store through
 * the base class's Modify, and CreateStatUpdater passes this instance to a new
 * InventoryTransactionAmountStatUpdater.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Evaluation;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Storage;
using Carbon.Core.Types.Units;
using Carbon.Attributes;
using Carbon.Simulation.Systems.Player;
using Carbon.Simulation.Data;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
    /// <summary>
    /// Statistical attributes for a stat which counts the amount of an inventory a 
    /// player has had transact.
    /// </summary>
    [AttributeType]
    public sealed class InventoryTransactionAmountStatAttributes : PerPlayerStatAttributesBase
    {
        private Reference<InventoryAttributes> inventoryId;
        private TransactionOperator transactionOperator;

        /// <summary>
        /// Inventory whose transactions should be monitored.
        /// </summary>
        [RequiredReference]
        [Core.PropertyMetadata(
            isUserVisible: true,
            displayName: "Inventory",
            group: "Filter",
            description: "Inventory whose transactions should be monitored")]
        public Reference<InventoryAttributes> InventoryId
        {
            get { return inventoryId; }
            set
            {
                // The setter rejects a default reference before storing anything, but the field
                // itself starts as default, so the getter can still return default if the property
                // was never set.
                Contract.Ensure(value != default(Reference<InventoryAttributes>));
                Modify(ref inventoryId, value);
            }
        }

        /// <summary>
        /// Transaction operator used to count towards the stat.
        /// </summary>
        [Core.PropertyMetadata(
            isUserVisible: true,
            displayName: "Transaction Operator",
            group: "Filter",
            description: "Desired transaction operator used to count towards stat")]
        public TransactionOperator TransactionOperator
        {
            get { return transactionOperator; }
            // Unlike InventoryId, this setter has no check, so any operator value, including the
            // default, is stored.
            set { Modify(ref transactionOperator, value); }
        }

        /// <inheritdoc />
        public sealed override StatUpdaterBase CreateStatUpdater()
        {
            // Each call builds a separate updater bound to this same attributes instance.
            return new InventoryTransactionAmountStatUpdater(this);
        }
    }
}
