using System.Linq;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    ///     An action that runs parallel actions together.
    /// </summary>
    public sealed class ParallelCompositeAction : PrincipalActionBase<ParallelCompositeAction.State, ParallelCompositeActionProvider>, IUndoAction
    {
        /// <inheritdoc />
        protected sealed override void OnNewState(State state)
        {
            // Results and States are filled by the same index as ParallelActions, and every later
            // loop relies on that match.
            for (int i = 0; i < mActionProvider.ParallelActions.Length; i++)
            {
                var actionProvider = (ActionProviderBase)mActionProvider.ParallelActions[i];
                state.Results.Add(ActionResult.Ready);
                state.States.Add(actionProvider.Action.GetStateContainer());
            }
        }

        /// <inheritdoc />
        protected sealed override void OnReleaseStateContainer(State state)
        {
            for (int i = 0; i < mActionProvider.ParallelActions.Length; i++)
            {
                var actionProvider = (ActionProviderBase)mActionProvider.ParallelActions[i];
                // Each child state goes back to its own action before the lists are cleared for
                // reuse.
                actionProvider.Action.ReleaseStateContainer(state.States[i]);
            }

            state.Results.Clear();
            state.States.Clear();
        }

        /// <summary>
        ///     Creates a new <see cref="ParallelCompositeAction" /> with the provided Action definition.
        /// </summary>
        /// <param name="actionProvider"></param>
        public ParallelCompositeAction(ParallelCompositeActionProvider actionProvider) : base(actionProvider)
        {
        }

        #region Overrides of ActionBase<ParallelCompositeActionProvider>

        /// <inheritdoc />
        protected sealed override void OnThreadTerminated(State state)
        {
            // Only children that have run get the termination call, because a Ready child holds no
            // live resources.
            for (int i = 0; i < mActionProvider.ParallelActions.Length; i++)
            {
                // Propagate thread termination if the action has executed
                if (state.Results[i] != ActionResult.Ready)
                {
                    var actionProvider = (ActionProviderBase)mActionProvider.ParallelActions[i];
                    actionProvider.Action.ThreadTerminated(state.States[i]);
                }
            }
        }

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(mActionProvider.ParallelActions, mActionProvider.ExecutionMode, mActionProvider.UndoActionsOnSuccess, state, context, dependencies, thread);
        }

        public static ActionResult Execute(Reference<ActionProviderBase>[] parallelActions, ParallelExecutionType executionMode, bool undoActionsOnSuccess, 
                                                State state, ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // This value is never read again here.
            Real startingThreadTime = thread.RemainingTickTime;
            bool completeImmediately = false;

            // Each child that runs starts from the tick time there was before it, and afterwards
            // the thread keeps the least time left by any child.
            var result = ActionResult.Executing;
            // this method is different than that of a Sequence in that ALL parallel actions are checked until success or Failure is encountered, unless a SucceedImmediately is
            // designated by the executionMode.

            Real shortestTime = thread.RemainingTickTime;

            // Children that already succeeded are skipped, so they run only once across ticks.
            for (int i = 0; i < parallelActions.Length; i++)
            {
                // Results[i] must exist for every action; OnNewState is what fills it.
                ActionResult actionResult = state.Results[i];
                // Anything other than success indicates there is work to be done
                if (actionResult != ActionResult.Success)
                {
                    // We want to ensure that any action that does not complete the cycle gets the full tick time - it will otherwise be decrementally less as we go through the list due to other actions manipulating it going each time.
                    Real lastTime = thread.RemainingTickTime;

                    var actionProvider = (ActionProviderBase)parallelActions[i];
                    // The context is passed by value, so one child's changes can reach the next
                    // child in this call but are lost after it.
                    actionResult = actionProvider.Action.Execute(state.States[i], ref context, dependencies, thread);
                    state.Results[i] = actionResult;
                    // For example, with 10 time left and children leaving 6 and 8, the thread ends
                    // with 6.
                    shortestTime = Real.Min(shortestTime, thread.RemainingTickTime);

                    if (actionResult == ActionResult.Failure)
                    {
                        result = ActionResult.Failure;
                        // The remaining children do not run this tick, and the tick time is not
                        // reset before the break.
                        break; // we do not need to check the rest - we can break out immediately.
                    }

                    // The value is overwritten on each child that runs, so only the last child
                    // that ran decides completeImmediately.
                    completeImmediately = actionResult == ActionResult.Success && executionMode == ParallelExecutionType.SucceedOnAnyActionComplete;
                    if (completeImmediately)
                    {
                        if (undoActionsOnSuccess)
                        {
                            // Undo goes to every child that is at Success or Executing, including
                            // the one that just succeeded.
                            UndoChildActions(state, parallelActions);
                        }
                        result = ActionResult.Success; 
                        break; // if we are executing a success immediately and completed, we can go ahead and break out of here as we have succeeded.
                    }
                    // Resets the clock so the next child sees the same budget as this one.
                    thread.SetRemainingTickTime(lastTime);
                }
            }
            // The composite uses as much time as its slowest child.
            thread.SetRemainingTickTime(shortestTime);
            
            // this is an "optimized" workaround added with no long term support in mind. In the future, a more robust system of
            // temporal management for actions will replace this, and should be revisited.
            bool succeedCompositeImmediately = completeImmediately || result == ActionResult.Failure;
            // Failure and an early success both return at once, before the all-complete check.
            if (succeedCompositeImmediately)
            {
                return result;
            }
            
            // We did not consider a succeedImmediate, so let's consider if we're succeeding based on every action finishing
            if (executionMode == ParallelExecutionType.SucceedOnAllActionsComplete)
            {             
                // See if any action is not finished, in which case we are now exiting early since there is still work to be done
                foreach (ActionResult actionResult in state.Results)
                {
                    // Any child that is still Ready or Executing keeps the composite running.
                    if (actionResult != ActionResult.Success)
                    {
                        return ActionResult.Executing;
                    }
                }

                // If we didn't exit early, that means that all actions are now complete, and we're free to return success
                if (undoActionsOnSuccess)
                {
                    // Children are undone only after all of them have succeeded, so the composite
                    // acts with no lasting effect.
                    UndoChildActions(state, parallelActions);
                }

                return ActionResult.Success;
            }

            // We need to keep looping through our actions, because we haven't encountered a fail case or success case, but we need to be executing because it's a succeed-on-some mode
            return ActionResult.Executing;
        }

        /// <summary>
        /// Children still at Ready or already at Failure are left alone, since they made no change
        /// to reverse.
        /// </summary>
        private static void UndoChildActions(State stateContainer, Reference<ActionProviderBase>[] actions)
        {
            for (int i = 0; i < stateContainer.Results.Count; i++)
            {
                ActionResult                    actionResult    = stateContainer.Results[i];

                // Anything at successful state or executing needs to be undone
                if (actionResult == ActionResult.Success || actionResult == ActionResult.Executing)
                {
                    var                         actionProvider  = (ActionProviderBase)actions[i];
                    ActionStateContainer        stateToUndo     = stateContainer.States[i];
                    // TryUndo is used because a child action need not support undo.
                    ActionHelper.TryUndo(actionProvider.Action, stateToUndo);
                }
            }
        }
        #endregion

        #region Implementation of IUndoAction

        /// <inheritdoc />
        public void Undo(ActionStateContainer state)
        {
            // Undoing the composite just undoes its children, unless UndoActionsOnSuccess already
            // undid them when the composite succeeded.
            var parallelState = state as State;
            bool succeeded = mActionProvider.ExecutionMode == ParallelExecutionType.SucceedOnAnyActionComplete
                ? parallelState.Results.Contains(ActionResult.Success)
                : parallelState.Results.All((result) => result == ActionResult.Success);
            if (mActionProvider.UndoActionsOnSuccess && succeeded)
            {
                return;
            }

            UndoChildActions(parallelState, mActionProvider.ParallelActions);
        }

        #endregion

        /// <summary>
        /// The state container for <see cref="ParallelCompositeActionProvider"/>
        /// </summary>
        public class State : ActionStateContainer
        {
            /// <summary>
            /// This is only the starting capacity; the lists grow if there are more parallel
            /// actions.
            /// </summary>
            private const int kParallelActionEstimate = 10;

            /// <summary>
            /// The results of the actions
            /// </summary>
            public readonly Collection<ActionResult>            Results = new Collection<ActionResult>(kParallelActionEstimate);
            /// <summary>
            /// The states for the actions
            /// </summary>
            public readonly Collection<ActionStateContainer>    States  = new Collection<ActionStateContainer>(kParallelActionEstimate);

            #region Overrides of ActionStateContainer

            /// <inheritdoc />
            public sealed override int GetChecksum()
            {
                int value = 0;
                for (int i = 0; i < Results.Count; i++)
                {
                    ActionStateContainer stateContainer = States[i];
                    // The result and state of each child are folded in index order, so the
                    // checksum depends on the order of the children.
                    value = Checksum.Combine(value, (int)Results[i], stateContainer != null ? stateContainer.GetChecksum() : 0);
                }

                return value;
            }

            #endregion
        }
    }
}
