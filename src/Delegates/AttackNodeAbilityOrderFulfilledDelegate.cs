/*
 * Pooled callback that passes an ability order's fulfillment status and ability to the
 * AttackNodeRuntime it was given. This lets the behaviour tree node react when the order it issued
 * finishes.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using static Carbon.Simulation.BehaviourTree.AttackNode;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Delegates
{
    /// <summary>
    /// Delegate that executes when an ability order exits.
    /// </summary>
    public sealed class AttackNodeAbilityOrderFulfilledDelegate : PooledDelegateBase<AttackNodeAbilityOrderFulfilledDelegate>, IActionDelegate<AbilityOrderFulfillmentStatus, AbilityAttributes>, IReleasable
    {
        private AttackNodeRuntime mNode;

        /// <summary>
        /// Binds the node that will receive the result. Execute uses it unchecked, so this call
        /// must come first. It returns this for chaining.
        /// </summary>
        public AttackNodeAbilityOrderFulfilledDelegate Initialize(AttackNodeRuntime node)
        {
            mNode = node;
            return this;
        }

        protected override void OnPoolObjectReleased()
        {
            // Released instances drop the node, so the pool does not hold it reachable.
            mNode = null;
        }

        public void Execute(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
        {
            mNode.OnAbilityOrderFulfilled(completedStatus, ability);
        }
    }
}
