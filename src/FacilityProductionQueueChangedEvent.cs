using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled event told when a producer's queue changed: an item was queued or cancelled. The
    /// item is the one cancelled, or null when the change concerns the whole queue.
    /// </summary>
    public sealed class FacilityProductionQueueChangedEvent : ExternalEvent<FacilityProductionQueueChangedEvent>
    {
        public enum ActionID
        {
            ItemQueued,
            ItemCanceled
        }

        public ActionID Action { get; private set; }
        public Entity<Sim> Producer { get; private set; }
        public Tag QueueTag { get; private set; }
        public ProductionItem Item { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FacilityProductionQueueChangedEvent GetEvent(int actionID, Entity<Sim> producer, Tag queueTag, ProductionItem item)
        {
            FacilityProductionQueueChangedEvent ev = Reserve();
            ev.Action = (ActionID)actionID;
            ev.Producer = producer;
            ev.QueueTag = queueTag;
            ev.Item = item;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FacilityProductionQueueChangedEvent Clone()
        {
            return GetEvent((int)Action, Producer, QueueTag, Item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Producer = Entity<Sim>.None;
            QueueTag = null;
            Item = null;
        }
    }
}
