/*
 * Behaviour-tree action node that runs one ability order. On entry it asks
 * ExecuteAbilityNodeHelper for an ability and a target by the attributes' source type and starts
 * tracking the target. If the ability can be invoked on a valid target, it posts an order that
 * clears the entity's queue. The runtime learns the order's ID on initialisation and sets the
 * node's result on fulfillment. On exit the node stops tracking and, while the order is still
 * outstanding, posts a cancel request. Ticks do nothing, so the result comes only from a failure
 * on entry or from the fulfillment callback.
 */
using System.Diagnostics;
using Carbon.AI;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    public class ExecuteAbilityNode : AIActionNodeBase
    {
        /// <summary>
        /// One static list is shared by every instance and reused as a one-element buffer for
        /// tracking calls; it is cleared before each use.
        /// </summary>
        private static Collection<Target<Sim>> sTargetScratchpad = new Collection<Target<Sim>>();

        private readonly AIExecuteAbilityNodeAttributes mAttributes;

        protected override NodeRuntimeBase ReserveRuntime()
        {
            return ExecuteAbilityNodeRuntime.Reserve();
        }

        public ExecuteAbilityNode(AIExecuteAbilityNodeAttributes attributes)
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
            ExecuteAbilityNodeRuntime runtime = Runtime.Cast<ExecuteAbilityNodeRuntime>();

            // The ability and its target come from the node's source.
            ExecuteAbilityNodeHelper.AbilityResult abilityResult = ExecuteAbilityNodeHelper.GetAbility(context.Entity, context.TeamMap, mAttributes.SourceType);
            runtime.Ability = abilityResult.Ability;
            runtime.AbilityTarget = abilityResult.AbilityTarget;
            // With no ability the node fails at once, and OnExit checks the same null to skip
            // untracking and cancelling.
            if (runtime.Ability == null)
            {
                runtime.Result = BehaviourTreeNodeResult.Failure;
                return;
            }

            // Tracking starts before the invoke and target checks, so OnExit untracks whenever an
            // ability was found, whether or not an order was posted.
            ModifyTrackingForAbilityTarget(context, runtime, track: true);

            if (runtime.Ability.CanInvoke(context.Entity) && runtime.Ability.IsTargetValid(context.Entity, runtime.AbilityTarget))
            {
                AbilityOrder abilityOrder = new AbilityOrder(context.Entity, runtime.Ability, runtime.AbilityTarget);

                // The handlers are attached before posting, and the order's raise methods travel
                // in the event, so the runtime receives both the order ID and the final status.
                abilityOrder.Initialised += runtime.OnAbilityOrderInitialised;
                abilityOrder.Fulfilled += runtime.OnAbilityOrderFulfilled;

                context.EntityProcess.Post(EnqueueAbilityOrderEvent.GetEvent(abilityOrder.IssuingCommander, abilityOrder.Ability, context.Entity, abilityOrder.Targets, OrderQueueOption.ClearAndEnqueue, abilityOrder.RaiseFulfilled, abilityOrder.RaiseInitialised));
            }
            else
            {
                runtime.Result = BehaviourTreeNodeResult.Failure;
            }
        }

        protected override void OnTick(AIContext context)
        {
        }

        protected override void OnExit(AIContext context)
        {
            //Release Ability Order
            ExecuteAbilityNodeRuntime runtime = Runtime.Cast<ExecuteAbilityNodeRuntime>();
            if (runtime.Ability == null)
            {
                return;
            }

            ModifyTrackingForAbilityTarget(context, runtime, track: false);

            // The ID is valid only between initialisation and fulfillment, so a cancel for active
            // or queued orders is posted only for an order that is still outstanding.
            if (runtime.AbilityOrderID.IsValid())
            {
                context.EntityProcess.Post(CancelAbilityOrderRequestEvent.GetEvent(context.Entity, runtime.AbilityOrderID, AbilityOrderStatusFilter.Active | AbilityOrderStatusFilter.Queued, false));
            }
        }

        private void ModifyTrackingForAbilityTarget(AIContext context, ExecuteAbilityNodeRuntime runtime, bool track)
        {
            sTargetScratchpad.Clear();
            sTargetScratchpad.Add(runtime.AbilityTarget);

            runtime.Ability.ModifyTargetTracking(context.Entity, sTargetScratchpad, track);
        }

        /// <summary>
        /// This method is marked Conditional("DEBUG"), so calls to it are kept only in builds that
        /// define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertIfNoMatchingAbilityForEntity(Entity<Sim> entity, AbilityAttributes abilityAttributes)
        {
        }

        public class ExecuteAbilityNodeRuntime : NodePooledRuntimeBase<ExecuteAbilityNodeRuntime>
        {
            public AbilityAttributes Ability;
            public AbilityOrderFulfillmentStatus CompletedStatus;
            public ID<IAbilityOrderID> AbilityOrderID;
            public Target<Sim> AbilityTarget;

            protected override void OnRuntimeReleased()
            {
                Ability = default(AbilityAttributes);
                AbilityOrderID = default(ID<IAbilityOrderID>);
                AbilityTarget = default(Target<Sim>);
                CompletedStatus = default(AbilityOrderFulfillmentStatus);
            }

            public void OnAbilityOrderFulfilled(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
            {
                Assert.IsTrue(AbilityOrderID.IsValid());

                CompletedStatus = completedStatus;
                AbilityOrderID = ID<IAbilityOrderID>.kInvalid;
                // The node is done with its order: it succeeds when the order was fulfilled.
                Result = completedStatus == AbilityOrderFulfillmentStatus.AnySuccess ? BehaviourTreeNodeResult.Success : BehaviourTreeNodeResult.Failure;
            }

            public void OnAbilityOrderInitialised(AbilityOrder abilityOrder)
            {
                AbilityOrderID = abilityOrder.AbilityOrderID;
            }
        }
    }
}
