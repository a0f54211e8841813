using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// This event is broadcast when a request to register 
    /// a new inventory type is made.
    /// </summary>
    public sealed class InventoryRegistrationRequestEvent : SynchronousEvent<InventoryRegistrationRequestEvent>
    {
        // The entity that is registering the inventory
        private Entity<Sim> mEntity;
        // The new inventory the entity wants to register
        private Data.InventoryCapacityAttributes mInventoryToRegister;
        // The Operator that has triggered this modification
        private ModificationOperation mOperator;

        /// <summary>
        /// The entity that has requested the inventory be registered
        /// </summary>
        public Entity<Sim> Entity { get => mEntity; private set => mEntity = value; }
        /// <summary>
        /// The new inventory the entity wants to register
        /// </summary>
        public Data.InventoryCapacityAttributes InventoryToRegister { get => mInventoryToRegister; private set => mInventoryToRegister = value; }
        /// <summary>
        /// The Operator that has triggered this modification
        /// </summary>
        public ModificationOperation Operator { get => mOperator; private set => mOperator = value; }

        /// <summary>
        /// Delivers an instance of an <see cref="InventoryRegistrationRequestEvent"/>.
        /// </summary>
        /// <param name="entity">The entity that requests the inventory registration.</param>
        /// <param name="inventoryToRegister">The inventory the entity wants to register.</param>
        /// <param name="modificationOperator">The Operator that has triggered this modification.</param>
        public static InventoryRegistrationRequestEvent GetEvent(Entity<Sim> entity, Data.InventoryCapacityAttributes inventoryToRegister, ModificationOperation modificationOperator)
        {
            // This synchronous event has no static Expect call or Clone, unlike the external
            // events here; it is delivered in place rather than copied.
            var r = GetInstanceWithIdentifier("InventoryRegistrationRequestEvent on " + entity.Name);

            // All fields are reassigned because pooled instances retain nothing useful from
            // earlier use.
            r.Entity = entity;
            r.InventoryToRegister = inventoryToRegister;
            r.Operator = modificationOperator;

            return r;
        }

        /// <summary>
        /// Handles release duties for this event once it is released back to the pool.
        /// </summary>
        protected override void OnEventReleased()
        {
            // Cleared on release so the pooled instance holds no reference to the requesting
            // entity.
            this.mEntity = default(Entity<Sim>);
            this.mInventoryToRegister = default(Data.InventoryCapacityAttributes);
            this.mOperator = default(ModificationOperation);
        }
    }
}
