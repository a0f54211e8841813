using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Memory;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps one TransactionQueue per inventory key for an entity. Queues come from a static pool
    /// shared by every manager of the same TEntity.
    /// </summary>
    public class TransactionManager<TEntity>
        where TEntity : EntityType
    {
        #region Fields
        /// <summary>
        /// A stack pool of TransactionQueues that have been created, but aren't in use at the moment.
        /// Using a stack-based approach enables the most-recently-used TransactionQueues to be spread out
        /// throughout the process, rather than always recycling the same ones over and over.
        /// </summary>
        private static StackPool<TransactionQueue<TEntity>> sTransactionQueuePool;

        /// <summary>
        /// The last transaction ID handed out; it starts again from 0 when the pool is initialised,
        /// so every simulation numbers its transactions the same way.
        /// </summary>
        private static int sLastTransactionID;

        private readonly SortedCollection<InventoryAttributes, TransactionQueue<TEntity>> mTransactionQueues;
        public SortedCollection<InventoryAttributes, TransactionQueue<TEntity>> TransactionQueues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mTransactionQueues; }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TransactionManager()
        {
            mTransactionQueues = new SortedCollection<InventoryAttributes, TransactionQueue<TEntity>>(InventoryManager<TEntity>.kInventoriesPerEntity, MemoryTag.Simulation);
        }

        #region Adding/Removing to Collection
        /// <summary>
        /// Add is not guarded against duplicates; how a key that is already present is handled
        /// depends on SortedCollection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTransactionQueue(InventoryAttributes id, TransactionQueue<TEntity> queue)
        {
            mTransactionQueues.Add(id, queue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TransactionQueue<TEntity> GetTransactionQueue(InventoryAttributes id)
        {
            TransactionQueue<TEntity> transactionQueue;
            return mTransactionQueues.TryGetValue(id, out transactionQueue)
                ? transactionQueue
                : null;
        }

        /// <summary>
        /// Only removes the entry; the queue is not given back to the pool here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveTransactionQueue(InventoryAttributes id)
        {
            return mTransactionQueues.Remove(id);
        }
        #endregion

        /// <summary>
        /// A new transaction ID; IDs count up from 1, so 0 never names a transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ID<ITransactionID<TEntity>> CreateUniqueID()
        {
            return new ID<ITransactionID<TEntity>>(++sLastTransactionID);
        }

        #region Pooling
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePool()
        {
            // Sized like the inventory pool, because each registered inventory gets exactly one
            // queue.
            sLastTransactionID = 0;
            sTransactionQueuePool = new StackPool<TransactionQueue<TEntity>>(
                "TransactionManager<TEntity>.sTransactionQueuePool",
                () => new TransactionQueue<TEntity>(),
                InventoryManager<TEntity>.kInventoryPoolSize,
                InventoryManager<TEntity>.kInventoryPoolGrowth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPool()
        {
            // The pool is the process's: where several simulations run in one process (peers
            // of one game), the first to shut down has cleared it already.
            sTransactionQueuePool?.Clear();
            sTransactionQueuePool = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TransactionQueue<TEntity> ReserveTransactionQueue()
        {
            TransactionQueue<TEntity> transactionQueue = sTransactionQueuePool.Reserve();
            return transactionQueue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseTransactionQueue(TransactionQueue<TEntity> transactionQueue)
        {
            sTransactionQueuePool.Release(transactionQueue);
        }
        #endregion
    }
}
