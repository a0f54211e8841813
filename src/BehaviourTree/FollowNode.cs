/*
 * Behaviour-tree action that has an entity follow its group's follow target by ordering the
 * configured follow ability and tracking the result. OnEnter stores the target in a pooled
 * per-context runtime and posts an enqueue-order event whose callbacks fill in the order ID and
 * completion status. OnTick maps that shared state to Executing, Success or Failure, and OnExit
 * detaches the callback and cancels the order if unfinished.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation.BehaviourTree
{
    public class FollowNode : AIActionNodeBase
    {
        public class FollowNodeRuntime : NodePooledRuntimeBase<FollowNodeRuntime>
        {
            public ID<IAbilityOrderID>  AbilityOrderID      = ID<IAbilityOrderID>.None;
            public Target<Sim>          Target              = Target<Sim>.None;
            public AbilityOrderFulfillmentStatus CompletedStatus = AbilityOrderFulfillmentStatus.None;

            /// <summary>
            /// Resets every field to its initial value so a runtime reused from the pool carries no
            /// earlier order ID, target or status.
            /// </summary>
            protected override void OnRuntimeReleased()
            {
                base.OnRuntimeReleased();
                CompletedStatus = AbilityOrderFulfillmentStatus.None;
                AbilityOrderID  = ID<IAbilityOrderID>.None;
                Target          = Target<Sim>.None;
            }

            /// <summary>
            /// Storing the outcome and clearing the order ID also turns off OnTick's target-change
            /// check, since that check needs a live ID.
            /// </summary>
            public void OnAbilityOrderFulfilled(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
            {
                CompletedStatus = completedStatus;
                AbilityOrderID  = ID<IAbilityOrderID>.None;
            }

            public void OnAbilityOrderInitialised(AbilityOrder abilityOrder)
                => AbilityOrderID = abilityOrder.AbilityOrderID;
        }

        private AIFollowNodeAttributes mAttributes;

        protected override NodeRuntimeBase ReserveRuntime() => NodePooledRuntimeBase<FollowNodeRuntime>.Reserve();

        public FollowNode(AIFollowNodeAttributes attributes)            
            => mAttributes = attributes;

        /// <summary>
        /// The node can only start when the entity owns an ability matching the configured follow
        /// ability.
        /// </summary>
        protected override bool CanActivate(AIContext context)
            => AbilitySimHelpers.GetAbilityMatchingAttributes(context.Entity, mAttributes.FollowAbility) != null;

        protected override void OnEnter(AIContext context)
        {
            var runtime         = GetRuntime<FollowNodeRuntime>(context);
            var groupMember     = context.Entity.GetComponent<Sim, AIGroupMemberComponent<Sim>>(AIGroupMemberComponent<Sim>.ComponentID);
            var target          = groupMember.FollowTarget;
            
            runtime.Target      = target;

            var commanderEntity = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(context.Entity);
            var completeDelegate     = context.DelegatePoolService.GetDelegate<FollowNodeAbilityOrderFulfilledDelegate>();
            completeDelegate.Initialize(runtime);
            // The event goes to the commander entity; the initialised callback sets
            // runtime.AbilityOrderID once the order exists, so the ID is None until then.
            var enqueueAbilityOrder = EnqueueAbilityOrderEvent.GetEvent(commanderEntity,
                mAttributes.FollowAbility,
                context.Entity,
                target,
                OrderQueueOption.ClearAndEnqueue,
                completeDelegate.Execute,
                runtime.OnAbilityOrderInitialised);

            context.EntityProcess.Post(enqueueAbilityOrder);
        }

        protected override void OnTick(AIContext context)
        {
            var runtime     = GetRuntime<FollowNodeRuntime>(context);
            var groupMember = context.Entity.GetComponent<Sim, AIGroupMemberComponent<Sim>>(AIGroupMemberComponent<Sim>.ComponentID);

            // Example: the order runs with target A and FollowTarget becomes B, so the node fails;
            // before the ID arrives or after fulfillment clears it, target changes go unchecked.
            if (runtime.AbilityOrderID != ID<IAbilityOrderID>.None && groupMember.FollowTarget != runtime.Target)
            {
                runtime.Result = BehaviourTreeNodeResult.Failure;
                return;
            }

            if (runtime.CompletedStatus != AbilityOrderFulfillmentStatus.None)
            {
                // Only AnySuccess counts as success; every other non-None status fails the node.
                runtime.Result = runtime.CompletedStatus == AbilityOrderFulfillmentStatus.AnySuccess ?
                    BehaviourTreeNodeResult.Success :
                    BehaviourTreeNodeResult.Failure;
                return;
            }

            runtime.Result = BehaviourTreeNodeResult.Executing;
        }

        protected override void OnExit(AIContext context)
        {
            var runtime         = GetRuntime<FollowNodeRuntime>(context);
            // The completion callback is detached first so a fulfillment arriving after exit
            // cannot write into this runtime, which the pool may hand to another context.
            var abilityOrder    = AbilityOrderHelper.GetAbilityOrder(context.Entity, runtime.AbilityOrderID, true, true);
            
            if (abilityOrder != null)
                abilityOrder.OnAbilityOrderFulfilled = null;

            if (!runtime.IsDone())
            {
                CancelAbilityOrderRequestEvent cancelEvent = CancelAbilityOrderRequestEvent.GetEvent(context.Entity, runtime.AbilityOrderID, AbilityOrderStatusFilter.Active | AbilityOrderStatusFilter.Queued, true);
                context.EntityProcess.Post(cancelEvent);
            }
        }
    }
}
