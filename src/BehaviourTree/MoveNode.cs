/*
 * Action node that moves an entity by ordering its move ability. On entry it picks a destination
 * through MoveNodeHelpers by the attributes' position type and may shift an entity target by the
 * mover's velocity. It then posts an order that clears the entity's queue, with a pooled delegate
 * for fulfillment and the runtime for initialisation. Each tick reports Executing until a
 * fulfillment status has arrived, and then reports Success.
 */
using Carbon.AI;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation.BehaviourTree
{
    public class MoveNode : AIActionNodeBase
    {
        private AIMoveNodeAttributes mAttributes;

        protected override NodeRuntimeBase ReserveRuntime()
        {
            return MoveNodeRuntime.Reserve();
        }

        public MoveNode(AIMoveNodeAttributes attributes)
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
            MoveNodeRuntime runtime = GetRuntime<MoveNodeRuntime>(context);
            runtime.Destination = MoveNodeHelpers.GetMoveTarget(context.Entity, mAttributes);

            //Anticipation: Position is based off of current velocity, not final target position
            if(mAttributes.AnticipationTime > Real.Zero)
            {
                // A lerp from zero to the velocity by the anticipation time equals the velocity
                // times that time. For example, a velocity of (2, 0) and a time of 1.5 give an
                // offset of (3, 0). A missing velocity component gives a zero offset.
                Vector2 targetPositionOffset = Vector2.Lerp(Vector2.Zero, context.Entity.GetComponent<VelocityComponent>()?.Velocity2 ?? Vector2.Zero, mAttributes.AnticipationTime);

                // Only entity targets receive the offset, as a Vector3 with zero height; point
                // destinations stay as they were.
                if (runtime.Destination.UseTargetEntity)
                {
                    runtime.Destination = Target<Sim>.Create(runtime.Destination.TargetEntity, new Vector3(targetPositionOffset, Real.Zero));
                }
            }
            
            // The move is the entity's move ability ordered at the destination; the order's
            // outcome comes back through the runtime.
            var completeDelegate = context.DelegatePoolService.GetDelegate<MoveNodeAbilityOrderFulfilledDelegate>();
            // The delegate comes from the context's pool and is bound to this runtime before its
            // Execute method is handed to the order as the fulfillment callback.
            completeDelegate.Initialize(runtime);
            context.EntityProcess.Post(EnqueueAbilityOrderEvent.GetEvent(CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(context.Entity),
                mAttributes.MoveAbility, context.Entity, runtime.Destination, OrderQueueOption.ClearAndEnqueue,
                completeDelegate.Execute, runtime.OnAbilityOrderInitialised));
        }

        protected override void OnTick(AIContext context)
        {
            MoveNodeRuntime runtime = GetRuntime<MoveNodeRuntime>(context);

            // Any status other than None yields Success, whatever that status is, and the status
            // is reset to None before success is reported.
            if(runtime.CompletedStatus != AbilityOrderFulfillmentStatus.None)
            {
                runtime.CompletedStatus = AbilityOrderFulfillmentStatus.None;

                runtime.Result = BehaviourTreeNodeResult.Success;
                return;
            }

            runtime.Result = BehaviourTreeNodeResult.Executing;
        }

        protected override void OnExit(AIContext context)
        {
            MoveNodeRuntime runtime = GetRuntime<MoveNodeRuntime>(context);
        }

        public class MoveNodeRuntime : NodePooledRuntimeBase<MoveNodeRuntime>
        {
            public AbilityOrderFulfillmentStatus CompletedStatus;
            public ID<IAbilityOrderID> AbilityOrderID;
            public Target<Sim> Destination;

            protected override void OnRuntimeReleased()
            {
                AbilityOrderID = default(ID<IAbilityOrderID>);
                CompletedStatus = default(AbilityOrderFulfillmentStatus);
                Destination = default(Target<Sim>);
            }

            public void OnAbilityOrderFulfilled(AbilityOrderFulfillmentStatus completedStatus, AbilityAttributes ability)
            {
                Assert.IsTrue(AbilityOrderID.IsValid());

                CompletedStatus = completedStatus;
                // The assert needs initialisation to have run first, and the ID is set to None so
                // the fulfilled order no longer counts as outstanding.
                AbilityOrderID = ID<IAbilityOrderID>.None;
            }

            public void OnAbilityOrderInitialised(AbilityOrder abilityOrder)
            {
                AbilityOrderID = abilityOrder.AbilityOrderID;
            }
        }
    }
}
