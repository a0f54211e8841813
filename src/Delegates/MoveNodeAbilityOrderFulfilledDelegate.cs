/*
 * Pooled callback that passes an ability order's fulfillment status and ability to the
 * MoveNodeRuntime it was initialized with, so that node learns how its order ended.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using static Carbon.Simulation.BehaviourTree.MoveNode;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    public sealed class MoveNodeAbilityOrderFulfilledDelegate : PooledDelegateBase<MoveNodeAbilityOrderFulfilledDelegate>, IActionDelegate<AbilityOrderFulfillmentStatus, AbilityAttributes>, IReleasable
    {
        private MoveNodeRuntime mNode;

        /// <summary>
        /// Execute uses mNode without a check, so this call must come first. It returns this for
        /// chaining.
        /// </summary>
        public MoveNodeAbilityOrderFulfilledDelegate Initialize(MoveNodeRuntime node)
        {
            mNode = node;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            // Released instances drop the node so the pool does not keep it reachable.
            mNode = null;
        }

        public void Execute(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
        {
            mNode.OnAbilityOrderFulfilled(completedStatus, ability);
        }
    }
}
