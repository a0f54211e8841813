/*
 * Scores finished constructions per player. Each ConstructionFinishedEvent is attributed to the
 * commander owning the built entity, and the base class adds a score using the configured filter
 * and weight map.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public sealed class EntitiesConstructedScoreStatUpdater : SimPerPlayerStatUpdaterBase<EntitiesConstructedScoreStatAttributes>
	{
		public EntitiesConstructedScoreStatUpdater(EntitiesConstructedScoreStatAttributes attributes) : base(attributes) { }

		protected sealed override void OnBindEventSystem(IEventSystem service)
		{
			service.AddHandler<ConstructionFinishedEvent>(OnConstructionFinishedEvent);
		}

		protected sealed override void OnUnbindEventSystem(IEventSystem service)
		{
			service.RemoveHandler<ConstructionFinishedEvent>(OnConstructionFinishedEvent);
		}

		private void OnConstructionFinishedEvent(ConstructionFinishedEvent ev)
		{
			Entity<Sim> commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.ConstructedEntity);
			// Unlike the count variant, the amount added comes from WeightMap rather than a fixed
			// one.
			AddToScore(ev.ConstructedEntity, commanderEntity, mAttributes.EntityFilter.Data, mAttributes.WeightMap);
		}
	}
}
