/*
 * Carries an entity, an inventory ID and an amount as a pooled external event, filled by GetEvent
 * on a pooled or new instance or copied into one by Clone.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class SetInventoryValueEvent : ExternalEvent<SetInventoryValueEvent>
    {
        public Entity<Sim> Entity { get; private set; }

        public InventoryAttributes InventoryID { get; private set; }
        public Real Amount { get; private set; }

        public override SetInventoryValueEvent Clone()
        {
            SetInventoryValueEvent evt = ExternalEvent<SetInventoryValueEvent>.GetPooledOrNew();

            evt.Entity = Entity;
            evt.InventoryID = InventoryID;
            evt.Amount = Amount;

            return evt;
        }

        /// <summary>
        /// Sets all three properties, so a reused pooled instance keeps nothing from its last use.
        /// </summary>
        public static SetInventoryValueEvent GetEvent(Entity<Sim> entity, InventoryAttributes inventoryID, Real amount)
        {
            SetInventoryValueEvent evt = ExternalEvent<SetInventoryValueEvent>.GetPooledOrNew();

            evt.Entity = entity;
            evt.InventoryID = inventoryID;
            evt.Amount = amount;

            return evt;
        }

        /// <summary>
        /// Clears the entity reference on release; InventoryID and Amount are overwritten by the
        /// next GetEvent or Clone.
        /// </summary>
        protected override void OnEventReleased()
        {
            Entity = null;
        }
    }
}
