/*
 * Pooled synchronous event that reports a full inventory: which inventory attributes, its owner,
 * the transaction queue involved and the last transaction. GetEvent fills an instance taken from
 * the base class, and OnEventReleased empties it, so a released instance keeps no references to
 * the entities or queues of its last use.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class InventoryFullEvent : SynchronousEvent<InventoryFullEvent>
    {
        /// <summary>
        /// Holds an InventoryAttributes object, which the property exposes under the name
        /// InventoryID.
        /// </summary>
        private InventoryAttributes mInventoryID;
        private Entity<Sim> mInventoryOwner;
        private TransactionQueue<Sim> mTransactionQueue;
        private Transaction<Sim> mLastTransaction;

        public InventoryAttributes InventoryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mInventoryID; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mInventoryID = value; }
        }

        public Entity<Sim> InventoryOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mInventoryOwner; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mInventoryOwner = value; }
        }

        public TransactionQueue<Sim> TransactionQueue
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mTransactionQueue; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mTransactionQueue = value; }
        }

        public Transaction<Sim> LastTransaction
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mLastTransaction; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mLastTransaction = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InventoryFullEvent GetEvent(InventoryAttributes inventoryID, Entity<Sim> inventoryOwner, TransactionQueue<Sim> transactionQueue, Transaction<Sim> lastTransaction)
        {
            // Every property is set after the instance is taken, so values from a previous use are
            // always replaced.
            var newEvent = GetEvent();

            newEvent.InventoryID = inventoryID;
            newEvent.InventoryOwner = inventoryOwner;
            newEvent.TransactionQueue = transactionQueue;
            newEvent.LastTransaction = lastTransaction;

            return newEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            InventoryID = null;
            InventoryOwner = null;
            TransactionQueue = null;
            // LastTransaction is reset with default rather than null, which works whether
            // Transaction<Sim> is a class or a struct.
            LastTransaction = default;
        }
    }
}
