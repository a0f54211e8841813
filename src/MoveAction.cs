/*
 * Issues a basic move order to the target's validated position on the first execute, then polls
 * for arrival. Principal in the state is both the first-execute marker and the entity polled, and
 * OnNewState resets it to None. Arrival means the entity has no MoveOrderPayload component and
 * counts as idle for movement.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// The principal moves toward the accessory target.
    /// </summary>
    public sealed class MoveAction : AccessoryActionBase<MoveAction.State, MoveActionProvider>
    {
        public sealed class State : ActionStateContainer, IAbilityOrderCompletionState
        {
            //stored for the sake of checking
            public Entity<Sim> Principal;

            public Boolean FirstExecute { get { return Principal == Entity<Sim>.None; } }

            public ActionResult IsActionComplete()
            {
                // Both conditions must hold: the order component is gone and the movement idle
                // check passes.
                bool isPathingCompleted = !Principal.HasComponent<MoveOrderPayload>() && EntityStateHelper.IsIdling(Principal, IdleConditionsFilter.Movement);
                
                if (isPathingCompleted) {
                    return ActionResult.Success;
                }
                else
                {
                    return ActionResult.Executing;
                }
            }

            public override Int32 GetChecksum()
            {
                return Principal.GetHashCode();
            }
        }

        protected sealed override void OnNewState(State state)
        {
            state.Principal = Entity<Sim>.None;
        }
        public MoveAction(MoveActionProvider actionProvider) :
            base(actionProvider, false)
        { }

        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            return Execute(state, principal, accessory);
        }

        public static ActionResult Execute(State state, Entity<Sim> principal, Target<Sim> moveTarget)
        {
            // Execution
            if (state.FirstExecute)
            {
                //attempt to set up a move order to the valid target position
                Vector2 destinationPosition;
                // Failure is returned before Principal is stored, so this state would still count
                // as a first execute.
                if (!moveTarget.TryGetValidTargetPosition2(out destinationPosition))
                {
                    return ActionResult.Failure;
                }

                //save ourselves for later when we check if the order is complete
                state.Principal = principal;
                // No exit callback is given, so completion relies only on polling the principal.
                MoveOrderPayload order = MoveOrderPayload.Reserve(destinationPosition, MoveOrderType.BasicMove, null);
                MoveOrderPayloadProcessor.AddMoveOrderPayload(principal, order);

                // The first call always reports Executing, even if the destination is the current
                // position.
                return ActionResult.Executing;
            }

            // Completion
            return state.IsActionComplete();
        }
    }
}
