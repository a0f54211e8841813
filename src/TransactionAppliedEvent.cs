/*
 * Reports a transaction applied to an entity as a pooled external event, with the amount before
 * and after it and an absolute cap. GetEvent stores all five values in a reserved instance, and
 * Clone passes them back through GetEvent. Release resets the references to null or default and
 * the amounts to zero. The change actually applied is not stored but derived from the two amounts
 * when read.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public class TransactionAppliedEvent : ExternalEvent<TransactionAppliedEvent>
    {
        public Entity<Sim>              TransactionReceivingEntity { get { return mTransactionReceivingEntity; } private set { mTransactionReceivingEntity = value; } }
        public Transaction<Sim>         Transaction { get { return mTransaction; } private set { mTransaction = value; } }

        public Real                     CurrentAmount { get { return mCurrentAmount; } private set { mCurrentAmount = value; } }
        public Real                     LastAmount { get { return mLastAmount; } private set { mLastAmount = value; } }
        public Real                     AbsoluteCap { get { return mAbsoluteCap; } private set { mAbsoluteCap = value; } }

        public Real                     ActualTransactionAmount
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                // Computed only from the two stored amounts: a last amount of 40 and a current
                // amount of 50 give 10, and the result is negative when the amount fell. The cap
                // plays no part here.
                return CurrentAmount - LastAmount;
            }
        }


        Entity<Sim>                     mTransactionReceivingEntity;
        Transaction<Sim>                mTransaction;

        Real                            mCurrentAmount;

        Real                            mLastAmount;
        Real                            mAbsoluteCap;


        [MethodImpl( MethodImplOptions.NoInlining )]
        public static TransactionAppliedEvent GetEvent(
            Entity<Sim>      transactionReceivingEntity,
            Transaction<Sim> transaction,
            Real currentAmount,
            Real lastAmount,
            Real absoluteCap )
        {
            TransactionAppliedEvent evnt = Reserve();

            evnt.mTransactionReceivingEntity =  transactionReceivingEntity;
            evnt.mTransaction =                 transaction;
            evnt.mCurrentAmount =               currentAmount;
            evnt.mLastAmount =                  lastAmount;
            // The cap is stored as given; nothing here checks it against the amounts.
            evnt.mAbsoluteCap =                 absoluteCap;
            return evnt;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        public override TransactionAppliedEvent Clone()
        {
            return GetEvent( mTransactionReceivingEntity, mTransaction, mCurrentAmount, mLastAmount, mAbsoluteCap );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnEventReleased()
        {
            mTransactionReceivingEntity =   null;
            mTransaction =                  default;
            // After release all three amounts are zero, so ActualTransactionAmount on a released
            // event reads zero.
            mCurrentAmount =                0;
            mLastAmount =                   0;
            mAbsoluteCap =                  0;
        }
    }
}
