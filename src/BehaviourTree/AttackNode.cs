/*
 * Behaviour-tree action node for attacking, built from AIAttackNodeAttributes. Its pooled runtime
 * records an ability order's ID when the order is initialised and records the fulfillment status
 * when the order completes. On each tick the node checks that status, reports success once it is
 * set and clears it back to None.
 */
using Carbon.AI;
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    public class AttackNode : AIActionNodeBase
    {
        private AIAttackNodeAttributes mAttributes;

        /// <summary>
        /// Each activation takes a runtime from the AttackNodeRuntime pool, and OnRuntimeReleased
        /// resets the runtime's fields before it is reused.
        /// </summary>
        protected override NodeRuntimeBase ReserveRuntime()
        {
            return AttackNodeRuntime.Reserve();
        }

        public AttackNode(AIAttackNodeAttributes attributes)
            : base(attributes)
        {
            mAttributes = attributes;
        }

        protected override bool CanActivate(AIContext context)
        {
            return true;
        }

        protected override void OnEnter(AIContext context)
        {
            AttackNodeRuntime runtime = GetRuntime<AttackNodeRuntime>(context);
            Assert.IsTrue(runtime != null);
        }

        protected override void OnTick(AIContext context)
        {
            AttackNodeRuntime runtime = GetRuntime<AttackNodeRuntime>(context);

            // None means no fulfillment has arrived yet, so the node leaves its result unchanged
            // for this tick.
            if (runtime.CompletedStatus != AbilityOrderFulfillmentStatus.None)
            {
                // The status is cleared before success is reported, so one fulfillment is not
                // reported again on a later tick.
                runtime.CompletedStatus = AbilityOrderFulfillmentStatus.None;

                runtime.Result = BehaviourTreeNodeResult.Success;
            }
        }

        protected override void OnExit(AIContext context)
        {
            AttackNodeRuntime runtime = GetRuntime<AttackNodeRuntime>(context);
        }

        public class AttackNodeRuntime : NodePooledRuntimeBase<AttackNodeRuntime>
        {
            public AbilityOrderFulfillmentStatus CompletedStatus;
            public ID<IAbilityOrderID> AbilityOrderID;
            public Target<Sim> CurrentTarget;

            protected override void OnRuntimeReleased()
            {
                AbilityOrderID = default(ID<IAbilityOrderID>);
                CompletedStatus = default(AbilityOrderFulfillmentStatus);
                CurrentTarget = default(Target<Sim>);
            }

            /// <summary>
            /// The assert requires that the order was initialised first, and the ID goes back to
            /// invalid so the fulfilled order no longer counts as outstanding.
            /// </summary>
            public void OnAbilityOrderFulfilled(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
            {
                Assert.IsTrue(AbilityOrderID.IsValid());

                CompletedStatus = completedStatus;
                AbilityOrderID = ID<IAbilityOrderID>.kInvalid;
            }

            public void OnAbilityOrderInitialised(AbilityOrder abilityOrder)
            {
                AbilityOrderID = abilityOrder.AbilityOrderID;
            }
        }
    }
}
