/*
 * Pooled callback that passes an ability order's fulfillment status and ability to the
 * FollowNodeRuntime it was initialized with, letting that node respond when its order finishes.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using static Carbon.Simulation.BehaviourTree.FollowNode;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    public sealed class FollowNodeAbilityOrderFulfilledDelegate : PooledDelegateBase<FollowNodeAbilityOrderFulfilledDelegate>, IActionDelegate<AbilityOrderFulfillmentStatus, AbilityAttributes>, IReleasable
    {
        private FollowNodeRuntime mNode;

        /// <summary>
        /// Execute uses mNode unchecked, so this must be called first. It returns this so the call
        /// can be chained.
        /// </summary>
        public FollowNodeAbilityOrderFulfilledDelegate Initialize(FollowNodeRuntime node)
        {
            mNode = node;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            // Clearing on release keeps the node from being held by a pooled instance.
            mNode = null;
        }

        public void Execute(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
        {
            mNode.OnAbilityOrderFulfilled(completedStatus, ability);
        }
    }
}
