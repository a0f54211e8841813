/*
 * Sums the amounts moved by applied inventory transactions, per player. The transaction's subject
 * commander is credited for each target whose share of the transaction fully succeeded and passes
 * the stat's filter.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;
using Inventory = Carbon.Simulation.Data.Inventory;

namespace Carbon.Simulation
{
	public sealed class InventoryTransactionAmountStatUpdater : PerPlayerCountStatUpdaterBase<InventoryTransactionAmountStatAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnBindEventSystem(IEventSystem service) => service.Subscribe<TransactionAppliedEvent>(OnTransactionAppliedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnUnbindEventSystem(IEventSystem service) => service.Unsubscribe<TransactionAppliedEvent>(OnTransactionAppliedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTransactionAppliedEvent(TransactionAppliedEvent ev)
		{
			var type = ev.request.Kind;

			// A stat type of ANY accepts every transaction kind; any other type accepts only an
			// exact match.
			if (statAttributes.Type is not Inventory.TransactionType.ANY && type != statAttributes.Type)
				return;

			var requestedAmount = ev.request.Amount;

			// Example: a request for 50 whose targets report SUCCESS with 50, SUCCESS with 30, and
			// a failed status adds 50, from the first target only.
			foreach (ref readonly var notification in ev.targetNotifications)
			{
				var targetEntity = notification.target;
				var realizedAmount = notification.actual;

				// The notification tells us the transaction status for each entity. 
				if (notification.status is not Inventory.TransactionStatus.SUCCESS)
					continue;

				// We do not count the transaction has succeeded if the requestAmount and realizedDelta isn't the same. 
				if (requestedAmount != realizedAmount)
					continue;

				// The filter is checked per target entity, so one transaction can credit some
				// targets and skip others.
				if (!SubjectPassesFilter(targetEntity, ev.subject.Value, statAttributes.Filter))
					continue;

				AddToCount(targetEntity, ev.subject.Value, statAttributes.Filter, realizedAmount);
			}
		}
	}
}
