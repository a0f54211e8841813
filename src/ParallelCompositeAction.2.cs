/*
 * Runs a set of child actions in parallel for a principal and can undo them. OnExecute reads the
 * child action references, the ParallelExecutionType and the undo-on-success flag from the
 * provider. It passes them, with the state, context, dependencies and thread, to the static
 * Execute, which returns PassedImmediately. Undo accepts only this action's State and hands it to
 * UndoChildActions, together with the child list read again from the provider.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class ParallelCompositeAction : PrincipalActionBase<ParallelCompositeAction.State, ParallelCompositeActionProvider>, IUndoAction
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
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnReleaseStateContainer(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnThreadTerminated(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Execute(Provider.ParallelActions.Calculate(),
				Provider.ExecutionMode.Calculate(),
				Provider.UndoActionsOnSuccess.Calculate(),
				state,
				context,
				dependencies,
				thread);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Reference<ActionProviderBase>[] parallelActions,
			ParallelExecutionType executionMode,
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
			// Containers of any other type fail the pattern match, so Undo does nothing for them.
			if(state is State sequentialState)
			{
				UndoChildActions(sequentialState, Provider.ParallelActions.Calculate());
			}
		}
	}
}
