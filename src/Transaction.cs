/*
 * Describes one pending change to an entity's inventory: which inventory, the amount, whether to
 * set, append or remove, and optionally the entity and commander it came from. Every public
 * constructor draws a fresh ID from TransactionManager's static counter, so building a transaction
 * advances the shared numbering. Transactions are queued in a TransactionQueue and applied by
 * StoreProcessor in queue order. Equality ignores the source entity and commander, and the hash
 * uses only the ID.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public struct Transaction<TEntity>
        : IEquatable<Transaction<TEntity>>
        , ITransactionID<TEntity>
        , IHasID
        where TEntity : EntityType
    {
        /// <summary>
        /// The struct's default value, made without a constructor, so it draws no ID from the
        /// counter.
        /// </summary>
        public static readonly Transaction<TEntity> kNullTransaction;

        /// <summary>
        /// Distinct for each construction, so two separately built transactions never compare equal
        /// unless the counter has been reset by InitializePool.
        /// </summary>
        public readonly ID<ITransactionID<TEntity>> TransactionID;
        public readonly InventoryAttributes InventoryID;
        public readonly Real Amount;
        public readonly TransactionOperator Operator;

        /// <summary>
        /// Set to Entity&lt;TEntity&gt;.Invalid by the constructors that take no sources.
        /// </summary>
        public readonly Entity<TEntity> SourceEntity;
        public readonly Entity<TEntity> SourceCommander;

        #region Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Transaction(
            ID<ITransactionID<TEntity>> id,
            InventoryAttributes inventoryID,
            Real amount,
            TransactionOperator transactionOperator,
            Entity<TEntity> sourceEntity,
            Entity<TEntity> sourceCommander)
        {
            TransactionID = id;
            InventoryID = inventoryID;
            Amount = amount;
            Operator = transactionOperator;

            SourceEntity = sourceEntity;
            SourceCommander = sourceCommander;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Transaction(
            InventoryAttributes inventoryID,
            Real amount,
            TransactionOperator transactionOperator)
        {
            WarnZeroAmountTransaction(amount);

            TransactionID = TransactionManager<TEntity>.CreateUniqueID();
            InventoryID = inventoryID;
            Amount = amount;
            Operator = transactionOperator;

            SourceEntity = Entity<TEntity>.Invalid;
            SourceCommander = Entity<TEntity>.Invalid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Transaction(
            InventoryAttributes inventoryID,
            int amount,
            TransactionOperator transactionOperator)
        {
            // The int amount is converted to Real, both for the warning and for the stored Amount.
            WarnZeroAmountTransaction(amount);

            TransactionID = TransactionManager<TEntity>.CreateUniqueID();
            InventoryID = inventoryID;
            Amount = amount;
            Operator = transactionOperator;

            SourceEntity = Entity<TEntity>.Invalid;
            SourceCommander = Entity<TEntity>.Invalid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Transaction(
            InventoryAttributes inventoryID,
            Real amount,
            TransactionOperator transactionOperator,
            Entity<TEntity> sourceEntity,
            Entity<TEntity> sourceCommander)
        {
            WarnZeroAmountTransaction(amount);

            TransactionID = TransactionManager<TEntity>.CreateUniqueID();
            InventoryID = inventoryID;
            Amount = amount;
            Operator = transactionOperator;
            SourceEntity = sourceEntity;
            SourceCommander = sourceCommander;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Transaction(
            InventoryAttributes inventoryID,
            int amount,
            TransactionOperator transactionOperator,
            Entity<TEntity> sourceEntity,
            Entity<TEntity> sourceCommander)
        {
            WarnZeroAmountTransaction(amount);

            TransactionID = TransactionManager<TEntity>.CreateUniqueID();
            InventoryID = inventoryID;
            Amount = amount;
            Operator = transactionOperator;
            SourceEntity = sourceEntity;
            SourceCommander = sourceCommander;
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method and the evaluation of their
        /// arguments are dropped from builds without that symbol, and a zero amount is still
        /// accepted there without a warning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void WarnZeroAmountTransaction(Real amount)
        {
            if (amount == Real.Zero)
            {
                K.LogWarning("Transaction created with Amount = 0!");
            }
        }
        #endregion

        /// <summary>
        /// Maps Set to Append, Append to Remove and Remove to Append; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TransactionOperator GetOppositeOperator(TransactionOperator originalOperator)
        {
            switch (originalOperator)
            {
                case TransactionOperator.Set:
                    return TransactionOperator.Append;

                case TransactionOperator.Append:
                    return TransactionOperator.Remove;

                case TransactionOperator.Remove:
                    return TransactionOperator.Append;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region Equality
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // A boxed Transaction of the same TEntity is unboxed and compared; null or any other
            // type gives false.
            return obj is Transaction<TEntity> && Equals((Transaction<TEntity>)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Uses only the ID, which Equals also requires to match, so equal transactions always
            // hash alike.
            return TransactionID.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Transaction<TEntity> other)
        {
            // SourceEntity and SourceCommander are not compared. TransactionQueue.Contains reaches
            // this method through the queue's default comparer.
            return
                TransactionID.Equals(other.TransactionID) &&
                InventoryID.Equals(other.InventoryID) &&
                Amount == other.Amount &&
                Operator == other.Operator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Transaction<TEntity> lhs, Transaction<TEntity> rhs)
        {
            return lhs.Equals(rhs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Transaction<TEntity> lhs, Transaction<TEntity> rhs)
        {
            return !lhs.Equals(rhs);
        }
        #endregion
    }
}
