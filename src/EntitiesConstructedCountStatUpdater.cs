/*
 * Counts finished constructions per player. For each ConstructionFinishedEvent it finds the
 * commander that owns the built entity and adds one through the base class. The event handler is
 * attached on bind and removed on unbind.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public sealed class EntitiesConstructedCountStatUpdater: SimPerPlayerStatUpdaterBase<EntitiesConstructedCountStatAttributes>
	{
		public EntitiesConstructedCountStatUpdater(EntitiesConstructedCountStatAttributes attributes) : base(attributes) {}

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
			// EntityFilter.Data is the filter the base class applies, and each event contributes
			// Real.One.
			AddToCount(ev.ConstructedEntity, commanderEntity, mAttributes.EntityFilter.Data, Real.One);
		}
	}
}
