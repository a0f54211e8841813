/*
 * Pooled callback that hands an attack-move order's exit, with the entity and goal result, to the
 * AttackMoveAction.State set at Initialize.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// Delegate that executes when an attack move order exits.
    /// </summary>
    public sealed class AttackMoveActionOrderExitingDelegate : PooledDelegateBase<AttackMoveActionOrderExitingDelegate>, IActionDelegate<Entity<Sim>, GoalResult>, IReleasable
    {
        private AttackMoveAction.State mState;

        /// <summary>
        /// Must precede Execute, since mState is used there without a check. Returning this lets
        /// the call chain right after taking an instance from the pool.
        /// </summary>
        public AttackMoveActionOrderExitingDelegate Initialize(AttackMoveAction.State state)
        {
            mState = state;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            // Cleared so that a pooled instance does not keep the state reachable.
            mState = null;
        }

        public void Execute(Entity<Sim> entity, GoalResult result)
        {
            mState.OnGoalExiting(entity, result);
        }
    }
}
