using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Logging;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed partial class WaitAction : PrincipalActionBase<WaitAction.State, WaitActionProvider>
	{
		#region Action Execution
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override void OnNewState(State state)
		{
			// Just try to bind into pathfinder cache every time a new state is spawned -> less overhead
			state.pathfinderCache.TryBindToCache(this.gameSimulation.entityTable.services, this.gameSimulation.runtimeUnit.GetSeed());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// principal is not used, but this is a great example that all principal actions still in principle have full access to the sim state. If needed this method can be called from accessory actions as well.
			return Execute(context.GetTickDurationSeconds(), ref state, out _);
		}

		/// <summary>
		/// Executes logic for this action.
		/// </summary>
		/// <param name="remainingTickTime">How much time this action should spend this tick.</param>
		/// <param name="state">State of this action.</param>
		/// <param name="timeConsumed">How much time was actually used for this. Usually this will be the same as the 'remainingTickTime' value, unless the action finished early.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Real remainingTickTime, ref State state, out Real timeConsumed)
		{
			// Time already used earlier in this tick is subtracted first, so chained actions share
			// one tick budget.
			var remainingDeltaTime = remainingTickTime - state.timeConsumed;

			// Finishing consumes only the remaining duration, e.g. 0.3 s left in a 1 s budget
			// reports 0.3 s; the leftover stays free for the caller.
			if (remainingDeltaTime >= state.remainingDuration)
			{
				timeConsumed = state.remainingDuration;

				return new ActionResult(ActionResult.Status.Success);
			}

			// Otherwise the whole budget is spent and the wait carries over into the next tick.
			state.remainingDuration -= remainingDeltaTime;
			timeConsumed = remainingDeltaTime;

			return new ActionResult(ActionResult.Status.InProgress);
		}
		#endregion

		#region State Container
		public partial class State : ActionStateContainer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public override int GetChecksum()
			{
				return remainingDuration.GetChecksum();
			}
		}
		#endregion
	}
}
