/*
 * Pooled callback that hands an attack-ground order's exit, with the entity and goal result, to
 * the AttackGroundAction.State set at Initialize.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// Delegate that executes when an attack ground order exits.
    /// </summary>
    public sealed class AttackGroundActionOrderExitingDelegate : PooledDelegateBase<AttackGroundActionOrderExitingDelegate>, IActionDelegate<Entity<Sim>, GoalResult>, IReleasable
    {
        private AttackGroundAction.State mState;

        /// <summary>
        /// Must be called before Execute, because Execute uses mState without a null check. It
        /// returns this so the call can be chained.
        /// </summary>
        public AttackGroundActionOrderExitingDelegate Initialize(AttackGroundAction.State state)
        {
            mState = state;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            // Clearing on release keeps the pool from retaining the state object.
            mState = null;
        }

        public void Execute(Entity<Sim> entity, GoalResult result)
        {
            mState.OnGoalExiting(entity, result);
        }
    }
}
