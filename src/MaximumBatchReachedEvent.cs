using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled event told when a production request asked for more batches than the producer's
    /// queue may hold: how many of them were left out.
    /// </summary>
    public sealed class MaximumBatchReachedEvent : ExternalEvent<MaximumBatchReachedEvent>
    {
        public Entity<Sim> Producer { get; private set; }
        public Tag QueueTag { get; private set; }
        public int BatchesOverLimit { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MaximumBatchReachedEvent GetEvent(Entity<Sim> producer, Tag queueTag, int batchesOverLimit)
        {
            MaximumBatchReachedEvent ev = Reserve();
            ev.Producer = producer;
            ev.QueueTag = queueTag;
            ev.BatchesOverLimit = batchesOverLimit;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override MaximumBatchReachedEvent Clone()
        {
            return GetEvent(Producer, QueueTag, BatchesOverLimit);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Producer = Entity<Sim>.None;
            QueueTag = null;
        }
    }
}
