/*
 * Scores production per player. For each EntityProducedEvent whose output entity passes the stat's
 * filter, the producing commander gains the weight that WeightMap assigns to that entity's
 * blueprint, regardless of the event's Count.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class EntitiesProducedScoreStatUpdater : PerPlayerScoreStatUpdaterBase<EntitiesProducedScoreStatAttributes>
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

			AddToScore(ev.outputEntity, ev.commander.Value, statAttributes.Filter, statAttributes.WeightMap);
		}
	}
}
