/*
 * Runs a script by posting a promise event and receives the result through the state. Each state
 * holds one callback bound to itself. Execute posts the event with that callback and returns the
 * result the callback last stored, which is Ready until a script reports back.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Simulation.Data;

	public sealed class ExecuteScriptAction : PrincipalActionBase<ExecuteScriptAction.State, ExecuteScriptActionProvider>
	{
		public class State : ActionStateContainer
		{
			public readonly System.Action<ActionResult> ActionResultDelegate;

			public ActionResult LastScriptResult;

			public State()
			{
				// Built once per state, so posting does not create a new delegate on each call.
				ActionResultDelegate = OnExecutionFinished;
			}

			private void OnExecutionFinished(ActionResult executionResult)
			{
				LastScriptResult = executionResult;
			}

			public override int GetChecksum() => 1;
		}

		protected sealed override void OnNewState(State state) => state.LastScriptResult = ActionResult.Ready;

		public ExecuteScriptAction(ExecuteScriptActionProvider actionProvider) : base(actionProvider) { }


		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) =>
			Execute(state, mActionProvider.Script, mActionProvider.ScriptModule, context, thread, dependencies.EntityProcess);

		public static ActionResult Execute(State state, string script, string source, ActionContext context, ActionThread thread, IEventBroadcaster eventBroadcaster)
		{
			eventBroadcaster.Post(ScriptActionPromiseEvent.GetEvent(script, source, context, thread, state.ActionResultDelegate));
			// Returns the value stored before this post, unless the callback runs during Post
			// itself.
			return state.LastScriptResult;
		}
	}
}
