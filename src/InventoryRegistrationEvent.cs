using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event broadcasts when an entity has requested to register an inventory and
    /// that process has completed successfully, or when an inventory has expired.
    /// </summary>
    public sealed class InventoryRegistrationEvent<TEntity> : ExternalEvent<InventoryRegistrationEvent<TEntity>> where TEntity : EntityType
    {
        // The entity that has registered the inventory
        private Entity<TEntity> mEntity;
        // The new inventory the entity has registered/unregistered
        private Data.InventoryCapacityAttributes mInventory;
        // The Operator that has triggered this modification
        private ModificationOperation mOperator;
        // Whether the event string should end with "expired"
        private bool mExpired;

        /// <summary>
        /// The entity that has registered/unregistered the inventory
        /// </summary>
        public Entity<TEntity> Entity { get => mEntity; private set => mEntity = value; }
        /// <summary>
        /// The new inventory the entity has registered/unregistered
        /// </summary>
        public Data.InventoryCapacityAttributes Inventory { get => mInventory; private set => mInventory = value; }
        /// <summary>
        /// The Operator that has triggered this modification
        /// </summary>
        public ModificationOperation Operator { get => mOperator; private set => mOperator = value; }
        /// <summary>
        /// Whether the event string should end with "expired".
        /// Used for providing feedback when an inventory has expired.
        /// </summary>
        public bool Expired { get => mExpired; private set => mExpired = value; }

        /// <summary>
        /// This event declares four expected entries, one per field: entity, inventory, operator
        /// and the expired flag.
        /// </summary>
        static InventoryRegistrationEvent() => Expect(4);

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
        public override InventoryRegistrationEvent<TEntity> Clone() =>
            InventoryRegistrationEvent<TEntity>.GetEvent(this.Entity, this.Inventory, this.Operator, this.Expired);

        /// <summary>
        /// Delivers an instance of an <see cref="InventoryRegistrationEvent{TEntity}"/>.
        /// </summary>
        /// <param name="entity">The entity whose inventory has been registered.</param>
        /// <param name="inventory">The entity's new inventory.</param>
        /// <param name="modificationOperator">The Operator that has triggered this modification.</param>
        /// <param name="expired">Whether the event string should end with "expired".</param>
        public static InventoryRegistrationEvent<TEntity> GetEvent(Entity<TEntity> entity, Data.InventoryCapacityAttributes inventory, ModificationOperation modificationOperator, bool expired = false)
        {
            // The entity name forms part of the identifier, so entity must be a live entity.
            var r = GetInstanceWithIdentifier("InventoryRegistrationEvent on " + entity.Name);

            // Each field is set explicitly, including Expired, because a reused pooled instance
            // would otherwise keep a stale value.
            r.Entity = entity;
            r.Inventory = inventory;
            r.Operator = modificationOperator;
            r.Expired = expired;

            return r;
        }

        /// <summary>
        /// Handles release duties for this event once it is released back to the pool.
        /// </summary>
        protected override void OnEventReleased()
        {
            // Clearing Expired to false on release means a reused instance reports a registration
            // unless the caller asks otherwise.
            this.mEntity = default(Entity<TEntity>);
            this.mInventory = default(Data.InventoryCapacityAttributes);
            this.mOperator = default(ModificationOperation);
            this.mExpired = default(bool);
        }
    }
}
