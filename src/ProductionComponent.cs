using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A producer's production state: one queue per queue of its production loadout, the items
    /// each holds in order (the first ones of a queue, up to its production slots, are in
    /// production), and the rally point produced entities go to.
    /// </summary>
    public sealed class ProductionComponent : PooledComponentBase<Sim, ProductionComponent>
    {
        private readonly Collection<ProductionQueue> mQueues = new Collection<ProductionQueue>(ProductionQueue.kExpectedSlotsSize);
        private int mNextItemID;

        public ProductionLoadoutAttributes Attributes;

        /// <summary>
        /// Where produced entities are placed; None places them at the producer.
        /// </summary>
        public Target<Sim> RallyPoint;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProductionComponent Reserve(ProductionLoadoutAttributes attributes)
        {
            ProductionComponent component = Reserve();
            component.Attributes = attributes;
            component.RallyPoint = Target<Sim>.None;
            component.mNextItemID = 1;
            if (attributes?.ProductionQueueCollection != null)
            {
                foreach (Carbon.Attributes.Reference<ProductionQueueAttributes> queueAttributes in attributes.ProductionQueueCollection)
                {
                    if (queueAttributes.Resolved != null)
                    {
                        component.mQueues.Add(ProductionQueue.Reserve(queueAttributes.Resolved));
                    }
                }
            }
            return component;
        }

        /// <summary>
        /// The number of queues the producer has.
        /// </summary>
        public int MaximumQueues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mQueues.Count; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProductionQueue GetQueue(int index)
        {
            return mQueues[index];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Tag GetQueueTag(int index)
        {
            return mQueues[index].QueueTag;
        }

        /// <summary>
        /// The queue of the tag; a null tag names the producer's first queue. Null when the
        /// producer has no such queue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProductionQueue GetQueue(Tag queueTag)
        {
            for (int i = 0; i < mQueues.Count; ++i)
            {
                if (queueTag == null || mQueues[i].QueueTag == queueTag)
                {
                    return mQueues[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The items of the tag's queue in order, those in production first; empty for a queue the
        /// producer lacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<ProductionItem> Producing(Tag queueTag)
        {
            ProductionQueue queue = GetQueue(queueTag);
            return queue != null ? queue.ProductionQueueCollection : Collection<ProductionItem>.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProductionItem ProducingAt(Tag queueTag, int index)
        {
            return Producing(queueTag)[index];
        }

        /// <summary>
        /// How many more items the tag's queue takes; none for a queue the producer lacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CurrentQueueCapacity(Tag queueTag)
        {
            ProductionQueue queue = GetQueue(queueTag);
            if (queue == null)
            {
                return 0;
            }
            if (queue.ProductionQueueAttributeReference.HasInfiniteQueueCapacity)
            {
                return int.MaxValue;
            }
            return System.Math.Max(queue.QueueSize - queue.ProductionQueueCollection.Count, 0);
        }

        /// <summary>
        /// How many more batches the tag's queue takes under a cap of maximumBatchesTag batches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int MaximumBatches(Tag queueTag, int maximumBatchesTag)
        {
            return System.Math.Max(maximumBatchesTag - Producing(queueTag).Count, 0);
        }

        /// <summary>
        /// Queues batches of the blueprint at the end of the tag's queue, each a new item with
        /// the next item ID and the blueprint's production time; the release callback runs when an
        /// item's entities are released for spawning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddToCurrentProducing(Tag queueTag, EntityBlueprint blueprint, int batches, ProductionItem.ReleaseForSpawningDelegate releaseForSpawning)
        {
            ProductionQueue queue = GetQueue(queueTag);
            if (queue == null)
            {
                return;
            }

            ProductionAttributes productionAttributes = blueprint.GetElement<ProductionAttributes>();
            Real productionTime = productionAttributes != null ? productionAttributes.ProductionTime : Real.Zero;
            for (int i = 0; i < batches; ++i)
            {
                queue.EnqueueToProductionQueue(ProductionItem.Reserve(mNextItemID++, blueprint, queue.QueueTag, 1, productionTime, releaseForSpawning));
            }
        }

        /// <summary>
        /// The invoices paid for the last batches of the blueprint in the tag's queue go to the
        /// last of them, which owns them from then on (and refunds them if it is cancelled).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddInvoices(Tag queueTag, EntityBlueprint blueprint, int batches, Collection<InventoryInvoice<Sim>> invoices)
        {
            Collection<ProductionItem> items = Producing(queueTag);
            for (int i = items.Count - 1; i >= 0 && batches > 0; --i)
            {
                if (items[i].Blueprint == blueprint)
                {
                    for (int j = 0; j < invoices.Count; ++j)
                    {
                        items[i].Invoices.Add(invoices[j]);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Takes the item out of its queue (and out of production); the caller releases it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveItem(ProductionItem item)
        {
            ProductionQueue queue = GetQueue(item.QueueTag);
            if (queue == null)
            {
                return;
            }
            queue.ProductionSlots.Remove(item);
            queue.ProductionQueueCollection.Remove(item);
        }

        /// <summary>
        /// Empties the tag's queue (and its production); the caller releases the items.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearQueue(Tag queueTag)
        {
            ProductionQueue queue = GetQueue(queueTag);
            if (queue == null)
            {
                return;
            }
            queue.ProductionSlots.Clear();
            queue.ProductionQueueCollection.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = mQueues.Count;
            for (int i = 0; i < mQueues.Count; ++i)
            {
                checksum ^= mQueues[i].GetChecksum();
            }
            return checksum;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            for (int i = 0; i < mQueues.Count; ++i)
            {
                ProductionQueue queue = mQueues[i];
                for (int j = 0; j < queue.ProductionQueueCollection.Count; ++j)
                {
                    queue.ProductionQueueCollection[j].Release();
                }
                ProductionQueue.Release(queue);
            }
            mQueues.Clear();
            Attributes = null;
            RallyPoint = Target<Sim>.None;
        }
    }
}
