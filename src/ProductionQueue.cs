/*
 * Pooled queue of ProductionItems for one producer, configured by a ProductionQueueAttributes.
 * Items wait in ProductionQueueCollection, and a second collection, ProductionSlots, is counted by
 * the slot getters. InitializePool must run before Reserve or Release, and Reserve attaches the
 * attributes that the size and slot getters read. Release hands the queue back, and the registered
 * callback empties both collections before reuse. Items are added at the back and removed from the
 * front or the back, with null returned when the queue is empty.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Logging;
using Carbon.Core.Pooling;
using Carbon.Core.Profiling;
using Carbon.Simulation.Data;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class ProductionQueue
    {
        /// <summary>
        /// Shared by all queues; null until InitializePool runs.
        /// </summary>
        private static StackPool<ProductionQueue> sProductionQueuePool;
        /// <summary>
        /// Used both as the pool's initial size and as the starting capacity of each queue's item
        /// collection.
        /// </summary>
        public const int kExpectedQueueSize = 10;
        public const int kExpectedSlotsSize = 2;

        public ProductionQueueAttributes ProductionQueueAttributeReference;
        public Collection<ProductionItem> ProductionQueueCollection;
        public Collection<ProductionItem> ProductionSlots;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProductionQueue()
        {
            ProductionQueueCollection = new Collection<ProductionItem>(kExpectedQueueSize);
            ProductionSlots = new Collection<ProductionItem>(kExpectedSlotsSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool()
        {
            using (Profiler.Marker("ProductionQueueReservePool"))
            {
                sProductionQueuePool = new StackPool<ProductionQueue>();
                sProductionQueuePool.InitializePool(kExpectedQueueSize);
                // Registers OnRelease so that a queue released to the pool comes back empty.
                sProductionQueuePool.Register(productionQueue => productionQueue.OnRelease());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            using (Profiler.Marker("ProductionQueueReleasePool"))
                sProductionQueuePool.DeallocatePool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProductionQueue Reserve(ProductionQueueAttributes productionQueueAttributes)
        {
            using (Profiler.Marker("ProductionQueueReserve"))
            {
                ProductionQueue productionQueue = sProductionQueuePool.Reserve();
                // Set on every reserve, so a reused queue never keeps the previous owner's
                // configuration.
                productionQueue.ProductionQueueAttributeReference = productionQueueAttributes;
                return productionQueue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Release(ProductionQueue productionQueue)
        {
            using (Profiler.Marker("ProductionQueueRelease"))
                sProductionQueuePool.Release(productionQueue);
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertProductionQueueIsValid(ProductionQueue productionQueue)
        {
            int queueSize = productionQueue.ProductionQueueAttributeReference != null ? productionQueue.ProductionQueueAttributeReference.QueueSize : -1;
            MinAssert.Int(productionQueue.ProductionQueueAttributeReference != null, queueSize, 0, "Queue size was invalid: {0}.", queueSize);
            MinAssert.Int(productionQueue.ProductionQueueCollection.Capacity, productionQueue.ProductionQueueCollection.Initial, productionQueue.ProductionQueueCollection.Initial, "ProductionQueueCollection capacity was invalid: {0}.", productionQueue.ProductionQueueCollection.Capacity);
            MinAssert.Int(productionQueue.ProductionSlots.Capacity, productionQueue.ProductionSlots.Initial, productionQueue.ProductionSlots.Initial, "ProductionSlots capacity was invalid: {0}.", productionQueue.ProductionSlots.Capacity);
        }

        public bool IsProducing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The answer comes from the pool's CheckIndex for this instance, not from the
                // queue's items or slots.
                return ProductionQueue.sProductionQueuePool.CheckIndex(this);
            }
        }

        public int SlotDifference
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Measured from the ProductionSlots collection's own Initial and Used values, not
                // from the attributes' ProductionSlots count that ActiveSlots returns.
                return ProductionSlots.Initial - ProductionSlots.Used;
            }
        }

        public int ActiveSlots
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Several getters below return a neutral value when no attributes are set (0, or
                // no tag), so an unassigned queue reads as empty.
                return ProductionQueueAttributeReference != null ? ProductionQueueAttributeReference.ProductionSlots : 0;
            }
        }

        public int UsedSlots
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ProductionSlots.Used;
            }
        }

        public Tag QueueTag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The ?. gives null when QueueTag itself is unset, so a missing attributes object
                // and a missing tag both give null.
                return ProductionQueueAttributeReference != null ? ProductionQueueAttributeReference.QueueTag?.Resolved : null;
            }
        }

        public int QueueSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ProductionQueueAttributeReference != null ? ProductionQueueAttributeReference.QueueSize : 0;
            }
        }

        public int QueueSizeDifference
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Compares configured queue size with the number of queued items. QueueSize 5
                // with 2 queued items gives 3.
                return ProductionQueueAttributeReference != null ? ProductionQueueAttributeReference.QueueSize - ProductionQueueCollection.Count : 0;
            }
        }

        public bool HasEnoughRoom
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // False when the queue is full or no attributes are set. QueueSize 5 with 5 items
                // gives 0, more items give a negative value, and missing attributes give 0 as
                // well.
                return QueueSizeDifference > 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRelease()
        {
            using (Profiler.Marker("ProductionQueueOnRelease"))
            {
                // Emptying both collections is what lets a pooled queue start empty; the
                // attributes reference is left for the next Reserve to replace.
                ProductionQueueCollection.Clear();
                ProductionQueueCollection.Trim();
                ProductionSlots.Clear();
                ProductionSlots.Trim();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnqueueToProductionQueue(ProductionItem productionItem)
        {
            // No room check is made here; HasEnoughRoom is the test against QueueSize.
            using (Profiler.Marker("ProductionQueueEnqueueItem"))
                ProductionQueueCollection.Add(productionItem);
        }

        /// <summary>
        /// Takes the oldest item (first in, first out) and returns null on an empty queue;
        /// RemoveAt(0) shifts the rest forward.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProductionItem DequeueFirstItemFromProductionQueue()
        {
            using (Profiler.Marker("ProductionQueueFirstItem"))
            {
                if (ProductionQueueCollection.IsEmpty)
                    return null;

                ProductionItem item = ProductionQueueCollection[0];
                ProductionQueueCollection.RemoveAt(0);
                return item;
            }
        }

        /// <summary>
        /// Takes the most recently added item and returns null on an empty queue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProductionItem DequeueLastItemFromProductionQueue()
        {
            using (Profiler.Marker("ProductionQueueDequeueItem"))
            {
                if (ProductionQueueCollection.IsEmpty)
                    return null;

                ProductionItem item = ProductionQueueCollection[ProductionQueueCollection.Count - 1];
                ProductionQueueCollection.RemoveLast();
                return item;
            }
        }

        /// <summary>
        /// Unlike the getters, this reads QueueSize without a null check, so attributes must be
        /// set. QueueSize 10 with 3 queued items and 1 slot gives 10 ^ 3 ^ 1 = 8.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            using (Profiler.Marker("ProductionQueueGetChecksum"))
            {
                int checksum = 0;
                checksum ^= ProductionQueueAttributeReference.QueueSize;
                checksum ^= ProductionQueueCollection.Count;
                checksum ^= ProductionSlots.Count;
                return checksum;
            }
        }
    }
}
