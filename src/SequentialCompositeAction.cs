using EntityType = Carbon.Core.Entities.Entity<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Action which executes collected child action in exclusively seqeunce step by step
    /// executing and complete one child action fully, before proceeding to the next
    /// </summary>
    public sealed class SequentialCompositeAction : PrincipalActionBase<SequentialCompositeAction.State, Data.SequentialCompositeActionProvider>, IUndoAction
    {
        #region Local containers

        /// <summary>
        /// State for the sequential composite action
        /// </summary>
        public class State : ActionStateContainer
        {
            #region Constants

            private const int kSequentialActionEstimate = 10;

            #endregion

            /// <summary>
            /// Action collection for sequential processing
            /// </summary>
            public int LastExecutionIndex;
            public readonly Core.Collections.Collection<ActionResult> Results = new Core.Collections.Collection<ActionResult>(kSequentialActionEstimate);
            public readonly Core.Collections.Collection<ActionStateContainer> States = new Core.Collections.Collection<ActionStateContainer>(kSequentialActionEstimate);

            /// <inheritdoc cref="ActionStateContainer.GetChecksum()"/>
            public override int GetChecksum()
            {
                // The checksum covers the resume index plus each child's result and state, so two
                // runs that stopped at the same child but differ in any child outcome give
                // different codes.
                var code = LastExecutionIndex;

                for (var i = 0; i < Results.Count; ++i)
                {
                    var state = States[i];
                    // Children without a state container contribute 0, which keeps the fold
                    // aligned by index.
                    code      = Core.Checksum.Combine(code, (int)Results[i], state != null ? state.GetChecksum() : 0);
                }

                return code;
            }
        }

        #endregion

        #region PrincipalActionBase<State, SequentialCompositeActionProvider> overrides

        /// <inheritdoc cref="ActionBase.OnNewState(ActionStateContainer)"/>
        protected sealed override void OnNewState(State state)
        {
            // Results and States are filled in provider order, so index i in both lists always
            // refers to SequentialActions[i].
            for (var i = 0; i < mActionProvider.SequentialActions.Length; ++i)
            {
                var child = (ActionProviderBase)mActionProvider.SequentialActions[i];
                state.Results.Add(ActionResult.Ready);
                state.States.Add(child.Action.GetStateContainer());
            }
        }

        /// <inheritdoc cref="ActionBase.OnReleaseStateContainer(ActionStateContainer)"/>
        protected sealed override void OnReleaseStateContainer(State state)
        {
            for (var i = 0; i < mActionProvider.SequentialActions.Length; ++i)
            {
                var child = (ActionProviderBase)mActionProvider.SequentialActions[i];
                // Each child's state is handed back to the child that created it before the lists
                // are cleared, so Results and States must still line up by index at this point.
                child.Action.ReleaseStateContainer(state.States[i]);
            }

            // Resetting the index lets a pooled state start again from the first child.
            state.LastExecutionIndex = 0;
            state.Results.Clear();
            state.States.Clear();
        }

        #endregion

        #region Constructors

        public SequentialCompositeAction(Data.SequentialCompositeActionProvider actionProvider)
        : base(actionProvider)
        {
        }

        #endregion

        #region ActionBase<State> Implementation

        /// <inheritdoc cref="ActionBase.ThreadTerminated(ActionStateContainer)"/>
        protected sealed override void OnThreadTerminated(State state)
        {
            // Terminate children in reverse
            for (var i = mActionProvider.SequentialActions.Length - 1; i >= 0; --i)
            {
                // Children still Ready were never executed, so they have no running work to
                // terminate.
                if (state.Results[i] == ActionResult.Ready)
                {
                    continue;
                }

                var child = (ActionProviderBase)mActionProvider.SequentialActions[i];
                child.Action.ThreadTerminated(state.States[i]);
            }
        }

        #endregion

        #region ActionBase implementation

        /// <inheritdoc />
        protected sealed override ActionResult OnExecute(State state, EntityType principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(mActionProvider.SequentialActions, mActionProvider.UndoActionsOnSuccess, state, context, dependencies, thread);
        }

        #endregion

        #region Execute() methods

        /// <summary>
        /// Exectues the given sequential actions, executing the actions in order declaration 
        /// putting on the sequence number are ordering the action declaration in the provider
        /// column.
        /// </summary>
        /// <param name="sequentialActions">Provider column of sequential actions to execute in order</param>
        /// <param name="undoActionsOnSuccess">Whether to undo each child action in the sequential chain once successfully completed, optimization for memory</param>
        /// <param name="state">State container for sequential processing</param>
        /// <param name="context">Action context to relay to each child</param>
        /// <param name="dependencies">Shared action process injected dependencies</param>
        /// <param name="thread">Calling action thread</param>
        public static ActionResult Execute(Carbon.Attributes.Reference<ActionProviderBase>[] sequentialActions, bool undoActionsOnSuccess, State state, ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // Execute or push each action
            while (state.LastExecutionIndex < sequentialActions.Length)
            {
                // Execute or enqueue this action
                var child        = (ActionProviderBase)sequentialActions[state.LastExecutionIndex];
                // The same child is re-executed with its own state on every resume until it stops
                // returning Executing.
                var result       = child.Action.Execute(state.States[state.LastExecutionIndex], ref context, dependencies, thread);
                // The stored result is what later undo and termination read, so it must be written
                // before any early return.
                state.Results[state.LastExecutionIndex] = result;

                // Fail short
                if (result == ActionResult.Failure)
                {
                    // Children after a failure stay Ready, and earlier successes are not undone
                    // here.
                    return ActionResult.Failure;
                }

                // Otherwise continue onto to next action until all executed or we enqueue a child and must wait
                if (result == ActionResult.Executing)
                {
                    // LastExecutionIndex is left on the waiting child so the next call resumes at
                    // that child.
                    break;
                }

                // Otherwise it was successful
                ++state.LastExecutionIndex;
            }

            // Only reached with every child Success, for example 3 children with the index at 3.
            if (state.LastExecutionIndex == sequentialActions.Length)
            {
                // Undo each child now that they are completed
                if (undoActionsOnSuccess)
                {
                    UndoChildActions(state, sequentialActions);
                }

                return ActionResult.Success;
            }

            return ActionResult.Executing;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Walks children in reverse, so later effects are undone before the effects they may
        /// depend on.
        /// </summary>
        private static void UndoChildActions(State stateContainer, Carbon.Attributes.Reference<ActionProviderBase>[] actions)
        {
            for (var i = stateContainer.Results.Count - 1; i >= 0; --i)
            {
                var action = stateContainer.Results[i];

                // Ready and Failure children are skipped, since they left nothing to undo.
                if (action == ActionResult.Success || action == ActionResult.Executing)
                {
                    var child = (ActionProviderBase)actions[i];
                    var state = stateContainer.States[i];
                    ActionHelper.TryUndo(child.Action, state);
                }
            }
        }

        #endregion

        /// <inheritdoc cref="IUndoAction.Undo(ActionStateContainer)" />
        public void Undo(ActionStateContainer state)
        {
            // Undoes every child that reached Success or Executing, unless
            // UndoActionsOnSuccess already undid them when the sequence completed.
            var sequenceState = state as State;
            if (mActionProvider.UndoActionsOnSuccess && sequenceState.LastExecutionIndex == mActionProvider.SequentialActions.Length)
            {
                return;
            }

            UndoChildActions(sequenceState, mActionProvider.SequentialActions);
        }
    }
}
