/*
 * Counts finished constructions per player. While the event system is bound it listens for
 * ConstructionFinishedEvent, and for each constructed entity that passes the stat's filter it adds
 * one to the commanding player's count.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class EntitiesConstructedCountStatUpdater : PerPlayerCountStatUpdaterBase<EntitiesConstructedCountStatAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnBindEventSystem(IEventSystem service) => service.Subscribe<ConstructionFinishedEvent>(OnConstructionFinishedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnUnbindEventSystem(IEventSystem service) => service.Unsubscribe<ConstructionFinishedEvent>(OnConstructionFinishedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnConstructionFinishedEvent(ConstructionFinishedEvent ev)
		{
			// Entities rejected by the filter leave the count unchanged.
			if (!SubjectPassesFilter(ev.entity.Value, ev.commander.Value, statAttributes.Filter))
				return;

			AddToCount(ev.entity.Value, ev.commander.Value, statAttributes.Filter, 1);
		}
	}
}
