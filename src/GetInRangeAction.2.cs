/*
 * Defines the get-in-range action over a principal and a target, with a State container that sends
 * results to OnActionCompleted. OnExecute forwards to an instance Execute that returns
 * PassedImmediately without reading its arguments, so the action completes within one call.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class GetInRangeAction : AccessoryActionBase<GetInRangeAction.State, GetInRangeActionProvider>
	{
		public class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public State()
			{
				// Bound in the constructor so the callback is set before the container reaches any
				// execution.
				ResultCallback = OnActionCompleted;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum() => base.GetChecksum();

			[MethodImpl(MethodImplOptions.NoInlining)]
			private void OnGoalExiting(Entity<Sim> entity, GoalResult goalResult)
			{

			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => Execute(state, principal, accessory);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ActionResult Execute(State state, Entity<Sim> principal, Target<Sim> accessory) => ActionResult.PassedImmediately;
	}
}
