/*
 * A pooled first-in, first-out queue of transactions for one inventory. Producers enqueue through
 * Transactions, and StoreProcessor dequeues there until Count reaches zero.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public class TransactionQueue<TEntity>
        : IReleasable
        where TEntity : EntityType
    {
        private readonly Queue<Transaction<TEntity>> mTransactions;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TransactionQueue()
        {
            mTransactions = new Queue<Transaction<TEntity>>();
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mTransactions.Count; }
        }

        public Queue<Transaction<TEntity>> Transactions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mTransactions; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear(Entity<TEntity> transactionReceivingEntity, IEventBroadcaster eventBroadcaster)
        {
            // Both arguments are ignored; this only empties the queue, as Release does.
            mTransactions.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(Transaction<TEntity> item)
        {
            // Matches by Transaction equality, so the ID, inventory, amount and operator must all
            // agree.
            return mTransactions.Contains(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Drops any pending transactions so that a queue reused from the pool starts empty.
            mTransactions.Clear();
        }
    }
}
