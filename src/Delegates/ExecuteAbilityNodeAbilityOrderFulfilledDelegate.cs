/*
 * Pooled callback that passes an ability order's fulfillment status and ability to the
 * ExecuteAbilityNodeRuntime it was initialized with, so that node learns how its order ended.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using static Carbon.Simulation.BehaviourTree.ExecuteAbilityNode;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    public sealed class ExecuteAbilityNodeAbilityOrderFulfilledDelegate : PooledDelegateBase<ExecuteAbilityNodeAbilityOrderFulfilledDelegate>, IActionDelegate<AbilityOrderFulfillmentStatus, AbilityAttributes>, IReleasable
    {
        private ExecuteAbilityNodeRuntime mNode;

        /// <summary>
        /// Must run before Execute, which uses mNode without a null check. Returning this allows
        /// chaining after a pool fetch.
        /// </summary>
        public ExecuteAbilityNodeAbilityOrderFulfilledDelegate Initialize(ExecuteAbilityNodeRuntime node)
        {
            mNode = node;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            // Clearing on release keeps the node from staying reachable through the pool.
            mNode = null;
        }

        public void Execute(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
        {
            mNode.OnAbilityOrderFulfilled(completedStatus, ability);
        }
    }
}
