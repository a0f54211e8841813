/*
 * Sums the amounts of transactions that match one configured inventory and one configured
 * operator. Each match is credited to the transaction's source commander.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class InventoryTransactionAmountStatUpdater: SimPerPlayerStatUpdaterBase<InventoryTransactionAmountStatAttributes>
	{
		public InventoryTransactionAmountStatUpdater(InventoryTransactionAmountStatAttributes attributes) : base(attributes) {}

		protected sealed override void OnBindEventSystem(IEventSystem service)
		{
			service.AddHandler<TransactionAppliedEvent>(OnTransactionAppliedEvent);
		}
		
		protected sealed override void OnUnbindEventSystem(IEventSystem service)
		{
			service.RemoveHandler<TransactionAppliedEvent>(OnTransactionAppliedEvent);
		}

		private void OnTransactionAppliedEvent(TransactionAppliedEvent ev)
		{
			Transaction<Sim> transaction = ev.Transaction;
			InventoryAttributes inventoryAttr = mAttributes.InventoryId;
			
			// Both checks must pass. Transactions on other inventories, or with a different
			// operator, are ignored.
			if (transaction.InventoryID.ID == inventoryAttr.ID &&
			    transaction.Operator == mAttributes.TransactionOperator)
			{
				// The transaction Amount is added rather than one. The receiving entity is the
				// subject, the source commander is the owner, and no filter is used.
				AddToCount(ev.TransactionReceivingEntity, transaction.SourceCommander, null, transaction.Amount);
			}
		}
	}
}
