/*
 * Counts ability orders per player, but only when at least one of the ability's inventory costs is
 * paid to the commander. The handler is attached when the event system is bound and detached on
 * unbind.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class CommanderAbilityUsedCountStatUpdater: SimPerPlayerStatUpdaterBase<CommanderAbilityUsedCountStatAttributes>
	{
		public CommanderAbilityUsedCountStatUpdater(CommanderAbilityUsedCountStatAttributes attributes) : base(attributes) {}

		protected sealed override void OnBindEventSystem(IEventSystem service)
		{
			service.AddHandler<AbilityOrderCreatedEvent>(OnAbilityOrderCreatedEvent);
		}
		
		protected sealed override void OnUnbindEventSystem(IEventSystem service)
		{
			service.RemoveHandler<AbilityOrderCreatedEvent>(OnAbilityOrderCreatedEvent);
		}

		private void OnAbilityOrderCreatedEvent(AbilityOrderCreatedEvent ev)
		{
			AbilityAttributes abilityAttr = ev.Ability;
			Entity<Sim> commanderEntity = ev.Commander;
			
			// An order is ignored if it has no ability data, no commander, or no inventory cost
			// list.
			if (abilityAttr != null &&
			    commanderEntity != Entity<Sim>.None &&
			    abilityAttr.InventoryCosts != null)
			{
				foreach (InventoryCost invCostAttr in abilityAttr.InventoryCosts)
				{
					if (invCostAttr.Recipient == CostRecipient.Commander)
					{
						// The commander is both the subject and the owner, and no filter is used.
						// The return means an order adds one at most, even when several of its
						// costs go to the commander.
						AddToCount(commanderEntity, commanderEntity, null, Real.One);
						return;
					}
				}
			}
		}
	}
}
