/*
 * Stops the principal on the first execute by exiting its active goal stack and adding the
 * singleton StopGoal. The state remembers the principal so later executes skip that setup. The
 * action succeeds once the current goal is the StopGoal instance, which can already hold in the
 * same call as setup.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Stop the current goal stack immediately, and add stopping hard order
    /// </summary>
    public sealed class StopAction : PrincipalActionBase<StopAction.State, StopActionProvider>
    {
        public sealed class State : ActionStateContainer
        {
            public Entity<Sim> Entity;

            public bool IsInitialized
            {
                // Becomes true on the first execute, so the goal stack is exited only once per
                // state.
                get { return Entity != Entity<Sim>.None; }
            }

            public override int GetChecksum()
            {
                return Entity.GetHashCode();
            }
        }

        protected sealed override void OnNewState(State state)
        {
            state.Entity = Entity<Sim>.None;
        }

        internal StopAction(StopActionProvider actionProvider) :
            base(actionProvider)
        { }

        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(state, principal, dependencies.EntityProcess);
        }

        internal static ActionResult Execute(State state, Entity<Sim> principal, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Initialization (immediate)
            if (!state.IsInitialized)
            {
                state.Entity = principal;

                StopGoal stopGoal = SingletonGoalBase<StopGoal>.Instance;
                GoalsProcessor.ExitActiveGoalStack(principal, entityProcess);
                GoalsProcessor.AddGoal(principal, stopGoal);
            }
            
            // Completion (next tick or later): once the stop goal has been entered, the unit has
            // stopped.
            if(GoalsProcessor.GetCurrentGoal(principal) == SingletonGoalBase<StopGoal>.Instance)
            {
                return ActionResult.Success;
            }
            return ActionResult.Executing;
        }
    }
}
