/*
 * Generic external event naming a receiving entity and a transaction; GetEvent fills a pooled
 * instance and release clears both.
 */
using Carbon.Logging;

using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class TransactionSkippedEvent<TEntity> : ExternalEvent<TransactionSkippedEvent<TEntity>>
	where TEntity : EntityType
	{
		public Entity<TEntity> TransactionReceivingEntity { get; private set; }
		public Transaction<TEntity> Transaction { get; private set; }

		static TransactionSkippedEvent() {}

		/// <summary>
		/// Unlike GetEvent, Clone builds the copy with new rather than taking it from the pool, so
		/// it never returns null; both properties are copied by assignment.
		/// </summary>
		public override TransactionSkippedEvent<TEntity> Clone()
		{
			var tse = new TransactionSkippedEvent<TEntity>();
				tse.TransactionReceivingEntity = TransactionReceivingEntity;
				tse.Transaction = Transaction;

			return tse;
		}

		public static TransactionSkippedEvent<TEntity> GetEvent( Entity<TEntity> transactionReceivingEntity, Transaction<TEntity> transaction )
		{
			var ev = TakeFromPool();
			if( ev == null ) return null;

			ev.TransactionReceivingEntity = transactionReceivingEntity;
			ev.Transaction = transaction;

			return ev;
		}

		protected override void OnEventReleased()
		{
			TransactionReceivingEntity = null;
			Transaction = default;
		}

	}
}
