/*
 * Repeats one child action, either indefinitely or until it has succeeded maxIterations times.
 * This state owns one child state container at a time. OnNewState acquires the container, Execute
 * swaps it for a fresh one after each success, and OnReleaseStateContainer returns it.
 * LoopedActionResult keeps the child's latest result. OnThreadTerminated forwards termination only
 * when that result is no longer Ready, meaning the child has actually run. A child failure fails
 * the whole loop at once.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     An action that executes a specific number of loops before succeeding.
    /// </summary>
    public sealed class LoopAction : PrincipalActionBase<LoopAction.State, LoopActionProvider>
    {
        /// <inheritdoc />
        protected sealed override void OnNewState(State state)
        {
            // The provider reference is cast to reach the child Action that owns its own state
            // pool.
            var actionProvider = (ActionProviderBase)mActionProvider.ActionToLoop;
            // The loop holds this child container until it is replaced after a success or released
            // with the loop's state.
            state.LoopedActionState = actionProvider.Action.GetStateContainer();
            state.IterationCount = 0;
            // Ready means the child has not run yet; OnThreadTerminated relies on this to skip
            // propagation.
            state.LoopedActionResult = ActionResult.Ready;
        }

        /// <inheritdoc />
        protected sealed override void OnReleaseStateContainer(State state)
        {
            var actionProvider = (ActionProviderBase)mActionProvider.ActionToLoop;
            // The child's container goes back to the child action that produced it.
            actionProvider.Action.ReleaseStateContainer(state.LoopedActionState);
            // A null container makes the checksum fall back to 0 for the child part.
            state.LoopedActionState = null;
            state.LoopedActionResult = ActionResult.Ready;
        }

        /// <summary>
        ///     Creates a new <see cref="LoopAction" /> with the provided Action definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public LoopAction(LoopActionProvider actionProvider) : base(actionProvider)
        {
        }

        #region Overrides of ActionBase<LoopActionProvider>

        /// <inheritdoc />
        protected sealed override void OnThreadTerminated(State state)
        {
            // Propagate thread termination if the action has executed
            if (state.LoopedActionResult != ActionResult.Ready)
            {
                var actionProvider = (ActionProviderBase)mActionProvider.ActionToLoop;
                // The child is terminated with the container for its current iteration, not with
                // any earlier one that was already released.
                actionProvider.Action.ThreadTerminated(state.LoopedActionState);
            }
        }

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var actionProvider = (ActionProviderBase)mActionProvider.ActionToLoop;
            // Execution mode and iteration limit are read from the provider on every call, while
            // progress lives in the state.
            return Execute(context, dependencies, thread, actionProvider.Action, mActionProvider.ExecutionMode, mActionProvider.MaxIterations, state);
        }

        public static ActionResult Execute(ActionContext context, ActionDependencies dependencies, ActionThread thread, ActionBase actionToLoop,
                                            LoopExecutionType executionMode, int maxIterations, State state)
        {
            // Indefinite mode ignores maxIterations. In counted mode with a limit of 0 or less,
            // the check fails, so the child never runs and the final return reports Success.
            if (executionMode == LoopExecutionType.Indefinite || state.IterationCount < maxIterations)
            {
                // The context is passed by reference, so any changes the child makes to it reach
                // the loop's caller.
                state.LoopedActionResult = actionToLoop.Execute(state.LoopedActionState, ref context, dependencies, thread);

                if (state.LoopedActionResult == ActionResult.Failure)
                {
                    // Failure ends the loop without counting or replacing the child's container.
                    return ActionResult.Failure;
                }

                if (state.LoopedActionResult == ActionResult.Success)
                {
                    // Only a successful child run counts as an iteration; Executing results keep
                    // the same iteration going.
                    state.IterationCount++;
                    actionToLoop.ReleaseStateContainer(state.LoopedActionState);
                    // A fresh container lets the next iteration start from the child's initial
                    // state instead of its finished one.
                    state.LoopedActionState = actionToLoop.GetStateContainer();
                }

                // Example: maxIterations 3 in counted mode. The third success raises the count to
                // 3, so the loop reports Success on that same call instead of one call later.
                if (executionMode != LoopExecutionType.Indefinite && state.IterationCount >= maxIterations)
                {
                    return ActionResult.Success;
                }

                return ActionResult.Executing;
            }

            // Reached only in counted mode when the count is already at or above the limit before
            // this call.
            return ActionResult.Success;
        }

        #endregion

        /// <summary>
        /// The state container for <see cref="LoopActionProvider"/>
        /// </summary>
        public class State : ActionStateContainer
        {
            /// <summary>
            /// The number of iterations of the actions.
            /// </summary>
            public int IterationCount;
            /// <summary>
            /// The states for the actions
            /// </summary>
            public ActionStateContainer LoopedActionState;
            /// <summary>
            ///		The result of the looped action
            /// </summary>
            public ActionResult LoopedActionResult;

            #region Overrides of ActionStateContainer

            /// <inheritdoc />
            public sealed override int GetChecksum()
            {
                // Combines the iteration count, the child's own checksum (0 if none) and the
                // child's last result as an int.
                return Checksum.Combine(IterationCount, LoopedActionState != null ? LoopedActionState.GetChecksum() : 0, (int)LoopedActionResult);
            }

            #endregion
        }
    }
}
