/*
 * Stops a principal. The State exposes an IsInitialized flag with only a getter, so after its
 * initializer sets it to false nothing in this type changes it. OnExecute passes the state, the
 * principal and entityProcess to the internal static Execute, which returns PassedImmediately.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class StopAction : PrincipalActionBase<StopAction.State, StopActionProvider>
	{
		public sealed class State : ActionStateContainer
		{
			public bool IsInitialized
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get;
			} = false;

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
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => Execute(state, principal, entityProcess);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ActionResult Execute(State state, Entity<Sim> principal, EntityProcess<Sim, SimCreationPayload> entityProcess) => ActionResult.PassedImmediately;
	}
}
