/*
 * Toggles a range indicator on the principal by posting a RangeIndicatorToggleRequestEvent built
 * from the provider's operation, blueprint, radius and weapon-range flag. Undo posts the same
 * request for the recorded entity, with the operation inverted by GetOpposite, through the
 * broadcaster stored during execution.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action to toggle a Radius Indicator on an entity
	/// </summary>
	public sealed class ToggleRangeIndicatorAction
		: PrincipalActionBase<ToggleRangeIndicatorAction.State, ToggleRangeIndicatorActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			#region Members
			public Entity<Sim> ModifiedEntity;
			public ModificationOperation RangeIndicatorToggle;
			public IEventBroadcaster EventBroadcaster;


			#endregion Members

			#region Overloaded ActionStateContainer Methods
			/// 
			/// <see cref="ActionStateContainer.GetChecksum"/>
			/// 
			public override int GetChecksum()
			{
				// The checksum covers only the modified entity.
				return ModifiedEntity.GetHashCode();
            }
			#endregion Overloaded ActionStateContainer Methods
		}

		protected sealed override void OnNewState(State state)
		{
			state.ModifiedEntity = Entity<Sim>.None;
			state.RangeIndicatorToggle = mActionProvider.ModifyAction;
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.ModifiedEntity = Entity<Sim>.None;
			state.EventBroadcaster = null;
			state.RangeIndicatorToggle = default(ModificationOperation);
		}

		/// <summary>
		/// The constructor is internal, so only code in this assembly can build the action.
		/// </summary>
		internal ToggleRangeIndicatorAction(ToggleRangeIndicatorActionProvider actionprovider) : base(actionprovider)
		{
		}

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// The entity and broadcaster are stored because Undo receives only the state container
			// and must address the same entity.
			state.ModifiedEntity = principal;
			state.EventBroadcaster = dependencies.EntityProcess;

			state.EventBroadcaster.Post(RangeIndicatorToggleRequestEvent<Sim>.GetEvent(principal, mActionProvider.ModifyAction,
				(EntityBlueprint)mActionProvider.RangeIndicator, mActionProvider.Radius, mActionProvider.UseWeaponRange));

			// Success is returned once the request is posted; showing or hiding the indicator
			// happens where the event is handled.
			return ActionResult.Success;
		}

		void IUndoAction.Undo(ActionStateContainer state)
		{
			State modState = (State)state;
			EventBase rangeIndicatorUndoEvent = RangeIndicatorToggleRequestEvent<Sim>.GetEvent(modState.ModifiedEntity,
				mActionProvider.ModifyAction.GetOpposite(), (EntityBlueprint)mActionProvider.RangeIndicator, mActionProvider.Radius, mActionProvider.UseWeaponRange);
			modState.EventBroadcaster.Post(rangeIndicatorUndoEvent);
			// The broadcaster is cleared after posting, so an undone state no longer holds a
			// reference to the entity process.
			modState.EventBroadcaster = null;
		}
	} // ToggleRangeIndicatorAction
} // Carbon.Simulation
