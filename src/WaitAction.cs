using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The principal remains in position for the given number of seconds.
    /// </summary>
    public sealed class WaitAction : PrincipalActionBase<WaitAction.State, WaitActionProvider>
    {
        public class State : ActionStateContainer
        {
            public Real TimeLeftToWait;
            
            public override int GetChecksum()
            {
                return TimeLeftToWait.GetHashCode();
            }
        }

        protected sealed override void OnNewState(State state)
        {
            state.TimeLeftToWait = mActionProvider.WaitTime;
        }

        public WaitAction(WaitActionProvider actionProvider) :
            base(actionProvider)
        { }

        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            Real consumedTime;
            // Split out as a static method so the timing logic can run without a thread. Only the
            // time that was actually consumed is charged to the tick.
            ActionResult waitResult = Execute(thread.RemainingTickTime, ref state, out consumedTime);
            thread.ConsumeTickTime(consumedTime);
            return waitResult;
        }

        public static ActionResult Execute(Real remainingTickTime, ref State state, out Real timeConsumed)
        {
            // For example, with 0.3 left and 1 remaining in the tick, this consumes 0.3 and leaves
            // 0.7 for the next actions.
            timeConsumed = Real.Min(state.TimeLeftToWait, remainingTickTime);
            
            // Decrement the amount of time we have to wait by the time allowed to be consumed
            state.TimeLeftToWait -= timeConsumed;

            // Returns success when we are finished waiting.
            if (state.TimeLeftToWait <= Real.Zero)
            {
                return ActionResult.Success;
            }

            return ActionResult.Executing;
        }
    }
}
