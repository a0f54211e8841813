/*
 * Moves the principal toward the target by adding a GetInRangeGoal on the first execute, then
 * reading the exit result that arrives through a pooled delegate bound to the state. Until that
 * result arrives the action keeps executing. Interrupted or Exit fail it, and any other result
 * succeeds. First-execute tracking is an explicit flag, reset with the result in OnNewState.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// The principal moves to the target until it is within range of it.
    /// </summary>
    public sealed class GetInRangeAction : AccessoryActionBase<GetInRangeAction.State, GetInRangeActionProvider>
    {
        public class State : ActionStateContainer
        {
            public GoalResult CallbackResult = GoalResult.None;
            /// <summary>
            /// Starts true and is reset by OnNewState, so each new state adds exactly one goal.
            /// </summary>
            public bool FirstExecute = true;

            public override int GetChecksum()
            {
                // Only the callback result feeds the checksum; the FirstExecute flag does not.
                return (Int32)CallbackResult;
            }

            public void OnGoalExiting(Entity<Sim> entity, GoalResult goalResult)
            {
                CallbackResult = goalResult;
            }
        }

        protected sealed override void OnNewState(State state)
        {
            state.CallbackResult = GoalResult.None;
            state.FirstExecute = true;
        }

        public GetInRangeAction(GetInRangeActionProvider actionProvider) :
            base(actionProvider, false)
        {}

        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(state, principal, accessory, dependencies.DelegateService);
        }

        private ActionResult Execute(State state, Entity<Sim> principal, Target<Sim> accessory, Core.Delegates.DelegatePoolService delegatePool)
        {
            // Execution
            if( state.FirstExecute )
            {
                // Cleared before setup, so a later call never adds a second goal even if this one
                // has not finished.
                state.FirstExecute = false;

                Delegates.GetInRangeActionOrderExitingDelegate getInRangeCompletionDelegate = delegatePool.GetDelegate<Delegates.GetInRangeActionOrderExitingDelegate>();
                getInRangeCompletionDelegate.Initialize(state);

                // The delegate's Execute, bound to this state, is the goal's callback; completion
                // below waits for CallbackResult to change from None.
                GetInRangeGoal getInRangeGoal = GetInRangeGoal.ReserveWithRange(
                                                                    accessory,
                                                                    Real.Zero,
                                                                    Real.Zero,
                                                                    getInRangeCompletionDelegate.Execute,
                                                                    false,
                                                                    false );

                GoalsProcessor.AddGoal(principal, getInRangeGoal);
            }

            // Completion
            if (state.CallbackResult == GoalResult.None)
            {
                return ActionResult.Executing;
            }
            // Example: a goal that exits with Interrupted makes the action fail rather than
            // succeed.
            if (state.CallbackResult == GoalResult.Interrupted || state.CallbackResult == GoalResult.Exit)
            {
                return ActionResult.Failure;
            }
            // Any result other than None, Interrupted or Exit counts as reaching range.
            return ActionResult.Success;
        }
    }
}
