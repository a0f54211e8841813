/*
 * Loops a provider-selected action for a principal. OnExecute reads the action to loop, the
 * LoopExecutionType and the maximum iteration count from the provider on every call. It hands
 * them, with the context, dependencies, thread and state, to the static Execute, which returns
 * PassedImmediately. The hooks for new, released and terminated containers are empty overrides, so
 * the State holds only what its base class provides.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class LoopAction : PrincipalActionBase<LoopAction.State, LoopActionProvider>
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
			return Execute(context, dependencies, thread,
				Provider.ActionToLoop.Calculate(),
				Provider.ExecutionMode.Calculate(),
				Provider.MaxIterations.Calculate(),
				state);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(ActionContext context, ActionDependencies dependencies, ActionThread thread, ActionBase actionToLoop, LoopExecutionType executionMode, int maxIterations, State state) => ActionResult.PassedImmediately;
	}
}
