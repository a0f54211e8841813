using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An event that broadcasts when the <see cref="TransactionHandlingMode"/> of a <see cref="InventoryCapacityComponent"/>
    /// has been changed.
    /// </summary>
    public sealed class InventoryTransactionHandlingModeChangedEvent :
        ExternalEvent<InventoryTransactionHandlingModeChangedEvent>
    {
        // The entity who owns this Inventory.
        private Entity<Sim> mInventoryOwner;
        // The Inventory ID of the Inventory that has had its transaction mode changed.
        private InventoryAttributes mInventoryID;
        // The new TransactionHandlingMode set by this modification.
        private TransactionHandlingMode mNewTransactionHandlingMode;

        /// <summary>
        /// The entity who owns this Inventory.
        /// </summary>
        public Entity<Sim> InventoryOwner { get => mInventoryOwner; private set => mInventoryOwner = value; }
        /// <summary>
        /// The Inventory ID of the Inventory that has had its transaction mode changed.
        /// </summary>
        public InventoryAttributes InventoryID { get => mInventoryID; private set => mInventoryID = value; }
        /// <summary>
        /// The new <see cref="TransactionHandlingMode"/> set by this modification.
        /// </summary>
        public TransactionHandlingMode NewTransactionHandlingMode { get => mNewTransactionHandlingMode; private set => mNewTransactionHandlingMode = value; }

        /// <summary>
        /// Expect(1) is passed the count of payload fields this event carries (owner, inventory ID
        /// and mode count as one here), so keep it in step when a field is added or removed.
        /// </summary>
        static InventoryTransactionHandlingModeChangedEvent() => Expect(1);

        /// <summary>
        /// Generates a copy of this object.
        /// NOTE:
        /// Inheritance is used here and will be used for all flat external events.
        /// Unfortunately, flat events like this may not provide the most safe way
        /// to generate copies of themselves, mainly because not all members of a flat event
        /// can assume that it is copyable. In such cases, another option is to simply introduce
        /// getters that do not return a copy, which is also fine as long as it is documented
        /// that no external handlers are to modify the object in any way.
        /// </summary>
        /// <returns>A copy of this event.</returns>
        public override InventoryTransactionHandlingModeChangedEvent Clone() =>
            InventoryTransactionHandlingModeChangedEvent.GetEvent(this.InventoryOwner, this.InventoryID, this.NewTransactionHandlingMode);

        /// <summary>
        /// Delivers an instance of an <see cref="InventoryTransactionHandlingModeChangedEvent"/>.
        /// </summary>
        /// <param name="inventoryOwner">The inventory owner.</param>
        /// <param name="inventoryID">The Inventory ID of the changed inventory.</param>
        /// <param name="newTransactionHandlingMode">The new transaction handling mode for the inventory.</param>
        public static InventoryTransactionHandlingModeChangedEvent GetEvent(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID, TransactionHandlingMode newTransactionHandlingMode)
        {
            // The identifier is built from the owner's name, so this event always expects a
            // non-null owner entity with a readable name.
            var r = GetInstanceWithIdentifier("InventoryTransactionHandlingModeChangedEvent on " + inventoryOwner.Name);

            // Every field is reassigned because the instance may come from the pool and still hold
            // nothing but defaults from its last release.
            r.InventoryOwner = inventoryOwner;
            r.InventoryID = inventoryID;
            r.NewTransactionHandlingMode = newTransactionHandlingMode;

            return r;
        }

        /// <summary>
        /// Handles release duties for this event once it is released back to the pool.
        /// </summary>
        protected override void OnEventReleased()
        {
            // Fields are reset on release so a pooled instance never leaks the previous owner or
            // mode into its next use.
            this.mInventoryOwner = default(Entity<Sim>);
            this.mInventoryID = default(InventoryAttributes);
            this.mNewTransactionHandlingMode = default(TransactionHandlingMode);
        }
    }
}
