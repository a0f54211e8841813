/*
 * Configures an action that changes how a referenced inventory handles transactions. The settings
 * are the target inventory, the handling mode and a minimum amount that applies only in the
 * minimum-amount mode. The provider stores these values without interpreting them. CreateAction
 * passes this instance to a ModifyTransactionHandlingAction, which reads them from here.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data.Journal;
using System;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class ModifyTransactionHandlingActionProvider : ActionProviderBase
    {
        private Reference<InventoryAttributes> _inventoryRef;
        private TransactionHandlingMode _inventoryTransactionHandlingMode;
        /// <summary>
        /// Backs the MinimumAmount property even though its name differs. It is stored whatever the
        /// mode is, and only the minimum-amount mode is described as using it.
        /// </summary>
        private int _inventoryAmount;

        [RequiredReference]
        [PropertyMetadata(true, "Inventory ID", "Action Settings", "The inventory to modify.")]
        public Reference<InventoryAttributes> InventoryID
        {
            get => _inventoryRef;
            set => _inventoryRef = value;
        }

        [PropertyMetadata(true, "Transaction Handling Mode", "Action Settings", "The way the specified inventory will handle transactions. NORMAL processes transactions as they added. IGNORE discards the transactions. DEFER stores the transactions until the TransactionMode is changed. MINIMUMAMOUNT applies the transactions, but will never fall below the specified value.")]
        public TransactionHandlingMode TransactionHandlingMode
        {
            get => _inventoryTransactionHandlingMode;
            set => _inventoryTransactionHandlingMode = value;
        }

        /// <summary>
        /// The lower bound of zero is declared as metadata. The setter stores negative values too.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Minimum Amount", "Action Settings", "The minimum amount for the inventory to hold if the Transaction mode is set to Minimum Amount.")]
        public int MinimumAmount
        {
            get => _inventoryAmount;
            set => _inventoryAmount = value;
        }

        /// <summary>
        /// The action keeps a reference to this provider, so it reads the current property values
        /// rather than copies.
        /// </summary>
        protected override ActionBase CreateAction()
        {
            return new ModifyTransactionHandlingAction(this);
        }
    }
}
