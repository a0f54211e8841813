/*
 * Runs a list of child actions one after another for a principal and can undo them. OnExecute
 * reads the ordered child action references and the undo-on-success flag from the provider. It
 * passes them, with the state, context, dependencies and thread, to the static Execute, which
 * returns PassedImmediately. Undo acts only on this action's own State type and passes it to
 * UndoChildActions with the child list read again from the provider.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class SequentialCompositeAction : PrincipalActionBase<SequentialCompositeAction.State, SequentialCompositeActionProvider>, IUndoAction
	{
		public class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum() => base.GetChecksum();

			[MethodImpl(MethodImplOptions.NoInlining)]
			public State()
			{
				ResultCallback = OnActionCompleted;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) {; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnThreadTerminated(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(Provider.SequentialActions.Calculate(),
				Provider.UndoActionsOnSuccess.Calculate(),
				state,
				context,
				dependencies,
				thread);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Reference<ActionProviderBase>[] sequentialActions,
			   bool undoActionsOnSuccess,
			   State state,
			   ActionContext context,
			   ActionDependencies dependencies,
			   ActionThread thread) => ActionResult.PassedImmediately;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void UndoChildActions(State stateContainer, Reference<ActionProviderBase>[] actions) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Undo(ActionStateContainer state)
		{
			// The pattern match skips containers that belong to other actions, so a mismatched
			// state is ignored instead of being cast.
			if(state is State sequentialState)
			{
				UndoChildActions(sequentialState, Provider.SequentialActions.Calculate());
			}
		}
	}
}
