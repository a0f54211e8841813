/*
 * Runs a nested action repeatedly at a fixed interval, measured against the thread's tick time.
 * OnNewState creates the nested action's state container and OnReleaseStateContainer hands it back
 * to that same action, so the nested state lives as long as this one. Each OnExecute advances
 * CurrentTime through the tick and fires the nested action whenever NextExecutionTime falls inside
 * it.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Action used to execute another action repeatedly at a fixed interval.
	/// </summary>
	public sealed class IntervalAction : PrincipalActionBase<IntervalAction.State, IntervalActionProvider>
	{
		public class State : ActionStateContainer
		{
			#region Members
			public Real CurrentTime;
			public Real NextExecutionTime;
			public ActionStateContainer ExecuteActionState;
			#endregion Members

			#region Construction

			#endregion Construction

			#region Overloaded ActionStateContainer Methods
			/// 
			/// <see cref="ActionStateContainer.GetChecksum"/>
			/// 
			public override int GetChecksum()
			{
				return Checksum.Combine(CurrentTime.GetHashCode(), ExecuteActionState != null ? ExecuteActionState.GetChecksum() : 0, NextExecutionTime.GetHashCode());
			}
			#endregion Overloaded ActionStateContainer Methods
		}

		#region Constructors

		public IntervalAction(IntervalActionProvider actionProvider) : base(actionProvider)
		{
		}
		#endregion Constructors

		#region Overloaded ActionBase Methods

		/// <summary>
		/// Get a new state container instance to service this action
		/// </summary>
		/// 
		/// <see cref="ActionBase.OnNewState"/>
		protected sealed override void OnNewState(State state)
		{
			state.CurrentTime = Real.Zero;
			state.NextExecutionTime = mActionProvider.IntervalLength;

			var actionProvider = (ActionProviderBase)mActionProvider.ActionToExecute;
			state.ExecuteActionState = actionProvider.Action.GetStateContainer();
		}

		protected sealed override void OnReleaseStateContainer(State state)
		{
			var actionProvider = (ActionProviderBase)mActionProvider.ActionToExecute;
			actionProvider.Action.ReleaseStateContainer(state.ExecuteActionState);
			state.ExecuteActionState = null;
		}

		protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			var actionProvider = (ActionProviderBase)mActionProvider.ActionToExecute;
			return Execute(principal, actionProvider.Action, mActionProvider.Duration, mActionProvider.IsIndefinite, mActionProvider.IntervalLength, state, context, dependencies, thread);
		}
		#endregion Overloaded ActionBase Methods

		private static ActionResult Execute(Entity<Sim> principal, ActionBase actionToExecute, Real duration, bool isIndefinite, Real intervalLength, State state, ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// A finite run shorter than one interval could never fire, so it fails at once.
			if (!isIndefinite && duration < intervalLength)
			{
				return ActionResult.Failure;
			}

			// Example with interval 2 and tick time 1: on the first tick 2 <= 0+1 is false and
			// CurrentTime becomes 1; on the next, 2 <= 1+1 holds, 1 unit is consumed, CurrentTime
			// becomes 2, the nested action runs and NextExecutionTime becomes 4. One long tick can
			// fire several times.
			while (state.NextExecutionTime <= state.CurrentTime + thread.RemainingTickTime)
			{
				Real time = state.NextExecutionTime - state.CurrentTime;
				thread.ConsumeTickTime(time);
				state.CurrentTime += time;

				// Here context is a by-value copy, so any writes the nested action makes through
				// ref stay inside this method.
				actionToExecute.Execute(state.ExecuteActionState, ref context, dependencies, thread);

				state.NextExecutionTime = (state.CurrentTime + intervalLength);

				// With duration 5 and interval 2, executions fall at 2 and 4; the next would be at
				// 6 > 5, so the action succeeds right after the second.
				if(!isIndefinite && state.NextExecutionTime > duration)
				{
					return ActionResult.Success;
				}
			}

			// Leftover tick time is only added to CurrentTime; it is not consumed.
			state.CurrentTime += thread.RemainingTickTime;
			return ActionResult.Executing;
		}
	} // IntervalAction
} // Carbon.Simulation
