/*
 * Turns off the principal's collision by posting a remove-collision event, and lets Undo post the
 * matching add event. Execute stores the entity, and the entity process as the broadcaster, in the
 * state for Undo to read back. Undo is meaningful only after Execute on the same state. Releasing
 * the state drops the broadcaster reference.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Simulation.Data;

	public sealed class DisableEntityCollisionAction : PrincipalActionBase<DisableEntityCollisionAction.State, DisableEntityCollisionActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			public Entity<Sim> ModifiedEntity;
			public IEventBroadcaster EventBroadcaster;

			public override int GetChecksum() => ModifiedEntity.GetHashCode();
		}

		protected sealed override void OnNewState(State state)
		{
			// Stays None until Execute runs, so the checksum of a fresh state reflects no target.
			state.ModifiedEntity = Entity<Sim>.None;
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			state.EventBroadcaster = null;
		}

		public DisableEntityCollisionAction(DisableEntityCollisionActionProvider actionProvider) : base(actionProvider) { }

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			state.ModifiedEntity = principal;
			state.EventBroadcaster = dependencies.EntityProcess;

			state.EventBroadcaster.Post( ModifyEntityCollisionEvent.GetEvent( principal, ModificationOperation.Remove ) );

			return ActionResult.Success;
		}

		void IUndoAction.Undo(ActionStateContainer state)
		{
			var actionState = state as State;

			actionState.EventBroadcaster.Post( ModifyEntityCollisionEvent.GetEvent( actionState.ModifiedEntity, ModificationOperation.Add ) );
		}
	}
}
