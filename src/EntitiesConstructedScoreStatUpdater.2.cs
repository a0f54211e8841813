/*
 * Scores finished constructions per player. While the event system is bound it handles
 * ConstructionFinishedEvent. For each constructed entity that passes the stat's filter, it adds to
 * the commanding player's score the weight that the stat's WeightMap gives the entity's blueprint.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class EntitiesConstructedScoreStatUpdater : PerPlayerScoreStatUpdaterBase<EntitiesConstructedScoreStatAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnBindEventSystem(IEventSystem service) => service.Subscribe<ConstructionFinishedEvent>(OnConstructionFinishedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnUnbindEventSystem(IEventSystem service) => service.Unsubscribe<ConstructionFinishedEvent>(OnConstructionFinishedEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnConstructionFinishedEvent(ConstructionFinishedEvent ev)
		{
			if (!SubjectPassesFilter(ev.entity.Value, ev.commander.Value, statAttributes.Filter))
				return;

			AddToScore(ev.entity.Value, ev.commander.Value, statAttributes.Filter, statAttributes.WeightMap);
		}
	}
}
