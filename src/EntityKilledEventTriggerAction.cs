/*
 * On its first execution only, subscribes a handler to killed-entity events on the entity process,
 * then keeps returning Executing. For each killed entry whose killer commander and victim both
 * match the provider's diplomacy masks relative to the principal, it runs the provider's trigger
 * action for the principal. Thread termination or undo removes the handler.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class EntityKilledEventTriggerAction : PrincipalActionBase<EntityKilledEventTriggerAction.State, EntityKilledEventTriggerActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			public IEventSystem  EventSystem;
			public EntityKilledEventTriggerActionProvider ActionProvider;
			public Entity<Sim> Principal;
			public bool FirstExecute;
			public readonly EventHandler<EntitiesKilledEvent> OnEntitiesKilledEvent;

			public State()
			{
				// Creating the delegate once per state means AddHandler and RemoveHandler get the
				// same instance, with no allocation per subscription.
				OnEntitiesKilledEvent = OnEntitiesKilled;
			}

			public override int GetChecksum()
			{
				return FirstExecute.GetHashCode();
			}

			private void OnEntitiesKilled(EntitiesKilledEvent ev)
			{
				foreach (var kvp in ev.KilledEntities)
				{
					var pair = kvp.Value;

					var killingEntityPlayerDiplomacyState = CommanderRelationHelper.GetDiplomacyState(Principal, pair.KillingEntityCommander);
					// The masks act as bit flags. A mask of 0b011 against a state of 0b100 gives 0
					// and skips the entry, while a state of 0b010 passes.
					if ((ActionProvider.KillerEntityDiplomacyState & killingEntityPlayerDiplomacyState) == 0)
					{
						continue;
					}

					var killedEntityPlayerDiplomacyState = CommanderRelationHelper.GetDiplomacyState(Principal, pair.KilledEntity);
					if ((ActionProvider.KilledEntityDiplomacyState & killedEntityPlayerDiplomacyState) == 0)
					{
						continue;
					}

					// Runs once per passing entry, so one event with three qualifying kills
					// triggers the action three times.
					ActionHelper.TryExecuteAction(Principal, Target<Sim>.None, ActionProvider.ActionOnTrigger,
						EventSystem);
				}
			}
		}

		#region Action overrides

		protected sealed override void OnNewState(State state)
		{
			state.Principal = Entity<Sim>.None;
			state.ActionProvider = mActionProvider;

			state.FirstExecute = true;
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.EventSystem = null;
			state.ActionProvider = null;
		}

		#endregion

		public EntityKilledEventTriggerAction(EntityKilledEventTriggerActionProvider actionProvider) : base(actionProvider)
		{
		}

		protected override sealed ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			if (state.FirstExecute)
			{
				// Clearing the flag at once means later ticks of this state only return Executing
				// and never add a second handler.
				state.FirstExecute = false;

				state.EventSystem = dependencies.EntityProcess;
				state.Principal = principal;
				state.EventSystem.AddHandler(state.OnEntitiesKilledEvent);
			}

			return ActionResult.Executing;
		}

		protected override void OnThreadTerminated(State state)
		{
			RemoveListener(state);
		}

		#region IUndoAction Implementation
		void IUndoAction.Undo(ActionStateContainer state)
		{
			RemoveListener(state as State);
		}

		private static void RemoveListener(State state)
		{
			if (state.EventSystem != null)
			{
				state.EventSystem.RemoveHandler(state.OnEntitiesKilledEvent);
				// Nulling the event system makes a second removal, such as termination after undo,
				// do nothing.
				state.EventSystem = null;
			}
		}
		#endregion
	}
}
