/*
 * Scores produced entities per player. Each EntityProducedEvent credits the owning commander, with
 * the amount taken from the configured weight map after the entity filter passes.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class EntitiesProducedScoreStatUpdater : SimPerPlayerStatUpdaterBase<EntitiesProducedScoreStatAttributes>
	{
		public EntitiesProducedScoreStatUpdater(EntitiesProducedScoreStatAttributes attributes) : base(attributes) { }

		protected sealed override void OnBindEventSystem(IEventSystem service)
		{
			service.AddHandler<EntityProducedEvent>(OnEntityProducedEvent);
		}

		protected sealed override void OnUnbindEventSystem(IEventSystem service)
		{
			service.RemoveHandler<EntityProducedEvent>(OnEntityProducedEvent);
		}

		private void OnEntityProducedEvent(EntityProducedEvent ev)
		{
			Entity<Sim> commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(ev.ProducedEntity);
			// The amount comes from WeightMap, which is how this differs from the count updater
			// that adds one.
			AddToScore(ev.ProducedEntity, commanderEntity, mAttributes.EntityFilter.Data, mAttributes.WeightMap);
		}
	}
}
