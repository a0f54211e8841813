/*
 * Reports that an item in a producer's queue moved, as a pooled external event holding the item
 * ID, slot index, producer, queue tag and move direction.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ProductionItemMovedEvent : ExternalEvent<ProductionItemMovedEvent>
    {
        public int ItemID { get; private set; }
        public int SlotIndex { get; private set; }
        public Entity<Sim> Producer { get; private set; }
        public Tag QueueTag { get; private set; }
        public ProductionMoveDirection MoveDirection { get; private set; }

        public static ProductionItemMovedEvent GetEvent(
            int itemID,
            int slotIndex,
            Entity<Sim> producer,
            Tag queueTag,
            ProductionMoveDirection moveDirection
        )
        {
            // GetEvent assigns all five properties, so values from an earlier use of a recycled
            // instance never survive into the new event.
            ProductionItemMovedEvent evt = ExternalEvent<ProductionItemMovedEvent>.GetPooledOrNew();
            evt.ItemID = itemID;
            evt.SlotIndex = slotIndex;
            evt.Producer = producer;
            evt.QueueTag = queueTag;
            evt.MoveDirection = moveDirection;
            return evt;
        }

        /// <summary>
        /// Clone draws its own instance rather than returning this and copies the five properties
        /// into it, so the copy and the original are separate objects that are released separately.
        /// </summary>
        public override ProductionItemMovedEvent Clone()
        {
            ProductionItemMovedEvent evt = ExternalEvent<ProductionItemMovedEvent>.GetPooledOrNew();
            evt.ItemID = ItemID;
            evt.SlotIndex = SlotIndex;
            evt.Producer = Producer;
            evt.QueueTag = QueueTag;
            evt.MoveDirection = MoveDirection;
            return evt;
        }

        protected override void OnEventReleased()
        {
            ItemID = 0;
            SlotIndex = 0;
            Producer = null;
        }
    }
}
