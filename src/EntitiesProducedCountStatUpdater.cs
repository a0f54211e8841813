/*
 * Counts produced entities per player. Each EntityProducedEvent credits the owning commander with
 * one, provided the entity passes the configured filter.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public sealed class EntitiesProducedCountStatUpdater: SimPerPlayerStatUpdaterBase<EntitiesProducedCountStatAttributes>
	{
		public EntitiesProducedCountStatUpdater(EntitiesProducedCountStatAttributes attributes) : base(attributes) {}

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
			// The produced entity is the filter subject, and the commander found above receives
			// the count.
			AddToCount(ev.ProducedEntity, commanderEntity, mAttributes.EntityFilter.Data, Real.One);
		}
	}
}
