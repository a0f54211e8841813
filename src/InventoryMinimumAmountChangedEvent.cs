using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// An event that broadcasts when the minimum amount tag/modifier of a <see cref="InventoryCapacityComponent"/> is changed.
    /// </summary>
    public sealed class InventoryMinimumAmountChangedEvent : ExternalEvent<InventoryMinimumAmountChangedEvent>
    {
        // The entity who owns this Inventory.
        private Entity<Sim> mInventoryOwner;
        // The Inventory ID of the Inventory that has had its minimum amount changed.
        private InventoryAttributes mInventoryID;
        // The new minimum amount set by this modification (0 being the default value).
        private Real mNewMinimumAmount;

        /// <summary>
        /// The entity who owns this Inventory.
        /// </summary>
        public Entity<Sim> InventoryOwner { get => mInventoryOwner; private set => mInventoryOwner = value; }
        /// <summary>
        /// The Inventory ID of the Inventory that has had its minimum amount changed.
        /// </summary>
        public InventoryAttributes InventoryID { get => mInventoryID; private set => mInventoryID = value; }
        /// <summary>
        /// The new minimum amount set by this modification (0 being the default value).
        /// </summary>
        public Real NewMinimumAmount { get => mNewMinimumAmount; private set => mNewMinimumAmount = value; }

        /// <summary>
        /// Expect(3) declares how many payload entries this event carries; update it alongside any
        /// change to the fields.
        /// </summary>
        static InventoryMinimumAmountChangedEvent() => Expect(3);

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
        public override InventoryMinimumAmountChangedEvent Clone() =>
            InventoryMinimumAmountChangedEvent.GetEvent(this.InventoryOwner, this.InventoryID, this.NewMinimumAmount);

        /// <summary>
        /// Delivers an instance of an <see cref="InventoryMinimumAmountChangedEvent"/>.
        /// </summary>
        /// <param name="inventoryOwner">The inventory owner.</param>
        /// <param name="inventoryID">The Inventory ID of the changed inventory.</param>
        /// <param name="newMinimumAmount">The new minimum amount for the inventory.</param>
        public static InventoryMinimumAmountChangedEvent GetEvent(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID, int newMinimumAmount) =>
            GetEvent(inventoryOwner, inventoryID, (Real)newMinimumAmount);

        /// <summary>
        /// Delivers an instance of an <see cref="InventoryMinimumAmountChangedEvent"/>.
        /// </summary>
        /// <param name="inventoryOwner">The inventory owner.</param>
        /// <param name="inventoryID">The Inventory ID of the changed inventory.</param>
        /// <param name="newMinimumAmount">The new minimum amount for the inventory.</param>
        public static InventoryMinimumAmountChangedEvent GetEvent(Entity<Sim> inventoryOwner, InventoryAttributes inventoryID, Real newMinimumAmount)
        {
            // The owner's name is read here, so a default owner entity cannot be passed in.
            var r = GetInstanceWithIdentifier("InventoryMinimumAmountChangedEvent on " + inventoryOwner.Name);

            // All three fields are overwritten on every fetch, since pooled instances are reused
            // after release.
            r.InventoryOwner = inventoryOwner;
            r.InventoryID = inventoryID;
            r.NewMinimumAmount = newMinimumAmount;

            return r;
        }

        /// <summary>
        /// Handles release duties for this event once it is released back to the pool.
        /// </summary>
        protected override void OnEventReleased()
        {
            // Resetting to defaults leaves the minimum amount at zero, which matches the
            // documented default value for a released instance.
            this.mInventoryOwner = default(Entity<Sim>);
            this.mInventoryID = default(InventoryAttributes);
            this.mNewMinimumAmount = default(Real);
        }
    }
}
