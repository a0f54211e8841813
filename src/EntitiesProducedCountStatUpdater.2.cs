/*
 * Counts produced entities per player by handling EntityProducedEvent while the event system is
 * bound. It filters the output entity and adds the event's Count to the producing commander's
 * total.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public sealed class EntitiesProducedCountStatUpdater : PerPlayerCountStatUpdaterBase<EntitiesProducedCountStatAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnBindEventSystem(IEventSystem service) => service.Subscribe<EntityProducedEvent>(OnEntityProducedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnUnbindEventSystem(IEventSystem service) => service.Unsubscribe<EntityProducedEvent>(OnEntityProducedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEntityProducedEvent(EntityProducedEvent ev)
		{
			if (!SubjectPassesFilter(ev.outputEntity, ev.commander.Value, statAttributes.Filter))
				return;

			// Count is converted to Real, so a batch producing 3 entities adds 3 in one sample.
			AddToCount(ev.outputEntity, ev.commander.Value, statAttributes.Filter, (Real)ev.Count);
		}
	}
}
