/*
 * Defines an attack action that acts on a principal entity and a target, with a per-run State
 * whose result callback is bound to OnActionCompleted. OnExecute forwards the principal and target
 * to the static Execute, which returns PassedImmediately without reading its arguments, so the
 * action completes within the same call.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public sealed class AttackAction : AccessoryActionBase<AttackAction.State, AttackActionProvider>
	{
		public class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public State()
			{
				// The callback is bound in the constructor so it is in place before the container
				// reaches any execution.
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
		public static ActionResult Execute(State state, Entity<Sim> goalOwner, Target<Sim> target) => ActionResult.PassedImmediately;
	}
}
