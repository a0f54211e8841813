/*
 * Scores kills per player. While the event system is bound it handles EntitiesKilledEvent and
 * credits the attacking commander with the WeightMap weight of the killed target, provided the
 * target passes the stat's filter.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class EntitiesKilledScoreStatUpdater : PerPlayerScoreStatUpdaterBase<EntitiesKilledScoreStatAttributes>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnBindEventSystem(IEventSystem service) => service.Subscribe<EntitiesKilledEvent>(OnEntitiesKilledEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnUnbindEventSystem(IEventSystem service) => service.Unsubscribe<EntitiesKilledEvent>(OnEntitiesKilledEvent);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEntitiesKilledEvent(EntitiesKilledEvent ev)
		{
			// The filter is applied to the killed target and checked against the attacker's
			// commander.
			if (!SubjectPassesFilter(ev.targetEntity.Value, ev.attackerCommander.Value, statAttributes.Filter))
				return;

			AddToScore(ev.targetEntity.Value, ev.attackerCommander.Value, statAttributes.Filter, statAttributes.WeightMap);
		}
	}
}
