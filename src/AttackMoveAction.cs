/*
 * Sends a principal to an accessory position with an attack-move order and keeps the action
 * running until the move ends. The first execution resolves the target position, stores principal
 * and position in the pooled state, and queues a move-order payload with a callback initialized
 * from that same state. Later executions only poll the state, which reports Success once a goal
 * result has been recorded through OnGoalExiting or the attack-move goal is found complete.
 */
using Carbon.Core;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation
{
    public sealed class AttackMoveAction : AccessoryActionBase<AttackMoveAction.State, AttackMoveActionProvider>
    {
        protected sealed override void OnNewState(State state)
        {
            // Resetting Principal to None is what makes FirstExecute true for a freshly reserved
            // state.
            state.Principal = Entity<Sim>.None;
            state.TargetPosition = Vector2.Zero;
            state.CallbackResult = GoalResult.None;
        }

        internal AttackMoveAction(AttackMoveActionProvider actionProvider) 
            : base(actionProvider, false) { }

        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            if (state.FirstExecute)
            {
                Vector2 targetPosition;
                // An accessory without a usable position fails the action before any order is
                // issued.
                if (accessory.TryGetValidTargetPosition2(out targetPosition) == false)
                {
                    return ActionResult.Failure;
                }

                state.Principal = principal;
                state.TargetPosition = targetPosition;

                // The callback is initialized with this state, and its Execute is handed to the
                // payload as the order's completion hook.
                AttackMoveActionOrderExitingDelegate callback = dependencies.DelegateService.GetDelegate<AttackMoveActionOrderExitingDelegate>();
                callback.Initialize(state);
                MoveOrderPayload attackMovePayload = MoveOrderPayload.Reserve(targetPosition, MoveOrderType.AttackMove, callback.Execute);
                MoveOrderPayloadProcessor.AddMoveOrderPayload(principal, attackMovePayload);

                return ActionResult.Executing;
            }

            return state.IsActionComplete();
        }

        public class State : ActionStateContainer, IAbilityOrderCompletionState
        {
            public Carbon.Core.Entities.Entity<Sim> Principal;
            public Vector2 TargetPosition;
            public GoalResult CallbackResult;

            public bool FirstExecute { get { return Principal == Carbon.Core.Entities.Entity<Sim>.None; } }

            public void OnGoalExiting(Carbon.Core.Entities.Entity<Sim> entity, GoalResult goalResult)
            {
                CallbackResult = goalResult;
            }

            public override int GetChecksum()
            {
                return Core.Checksum.Combine(Principal.GetHashCode(),
                     TargetPosition.GetHashCode(),
                    (int)CallbackResult);
            }

            /// <summary>
            /// Any recorded goal result, not only a successful one, counts as Success; with no
            /// result yet, the goal check decides between Executing and Success.
            /// </summary>
            public ActionResult IsActionComplete()
            {
                if (CallbackResult != GoalResult.None)
                {
                    return ActionResult.Success;
                }
                if( AttackMoveGoal.DidEntityCompleteAttackMoveGoal(Principal, TargetPosition) == false )
                { 
                    return ActionResult.Executing;
                }
                return ActionResult.Success;
            }
        }
    }
}
