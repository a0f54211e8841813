/*
 * Runs an attack order for one principal across ticks. On the first execute it stores the
 * principal and target, then either adds an attack goal on the target entity or queues an
 * attack-move order to the target position. Later executes ask the state whether the order is
 * done. The state is also the completion target: a pooled exiting delegate is initialized with it,
 * and its Execute is handed to the goal or move order as the exit callback. OnNewState must reset
 * Principal to None, because FirstExecute is derived from it.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// The order is given to attack a target, or if the target is a location, attack move to it.
    /// </summary>
    public sealed class AttackAction : AccessoryActionBase<AttackAction.State, AttackActionProvider>
    {
        public class State : ActionStateContainer, IAbilityOrderCompletionState
        {
            public Entity<Sim> Principal;
            public Target<Sim> Accessory;

            public GoalResult CallbackResult = GoalResult.None;

            /// <summary>
            /// True until OnExecute stores the principal, so a state reset to None always goes
            /// through setup again on its next execute.
            /// </summary>
            public Boolean FirstExecute { get { return Principal == Entity<Sim>.None; } }

            /// <summary>
            /// The stored principal, the target and the callback result all feed the checksum, so
            /// any difference in them between runs changes it.
            /// </summary>
            public override Int32 GetChecksum()
            {
                return Carbon.Core.Checksum.Combine(Principal.GetHashCode(),
                        Accessory.GetHashCode(),
                        (Int32)CallbackResult);
            }

            public void OnGoalExiting(Entity<Sim> entity, GoalResult goalResult)
            {
                CallbackResult = goalResult;
            }

            public ActionResult IsActionComplete()
            {
                // Any recorded exit result counts as success here, including one that is not a
                // normal finish; only the polling branches below can keep the action executing.
                if( CallbackResult != GoalResult.None )
                {
                    return ActionResult.Success;
                }

                // When no callback result has arrived, completion is polled: entity targets ask
                // AttackGoal, and position targets ask AttackMoveGoal about the same validated
                // position.
                if( Accessory.UseTargetEntity )
                {
                    if( !AttackGoal.DidEntityCompleteAttackGoal(Principal, Accessory) )
                    {
                        return ActionResult.Executing;
                    }
                }
                else
                {
                    // The target position is fetched again on every check rather than cached in
                    // the state.
                    Vector2 targetPosition = Accessory.GetValidatedTargetPosition2( );
                    if( !AttackMoveGoal.DidEntityCompleteAttackMoveGoal(Principal, targetPosition) )
                    {
                        return ActionResult.Executing;
                    }
                }

                return ActionResult.Success;
            }
        }

        protected sealed override void OnNewState(State state)
        {
            state.Principal = Entity<Sim>.None;
            state.Accessory = Target<Sim>.None;
            state.CallbackResult = GoalResult.None;
        }

        public AttackAction(AttackActionProvider actionProvider) :
            base(actionProvider, false) { }

        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // Setup happens once per state; every later call skips to IsActionComplete.
            if( state.FirstExecute )
            {
                state.Principal = principal;
                state.Accessory = accessory;

                if( accessory.UseTargetEntity )
                {
                    // The same pooled delegate type serves both branches; Initialize binds it to
                    // this state before its Execute is passed as the callback.
                    Delegates.AttackActionOrderExitingDelegate completionDelegate = dependencies.DelegateService.GetDelegate<Delegates.AttackActionOrderExitingDelegate>();
                    completionDelegate.Initialize(state);

                    // The attack goal is reserved with the AtAnyRange sticky targeting policy and
                    // the delegate's Execute as its exit callback.
                    AttackGoal attackGoal = AttackGoal.Reserve(accessory, StickyTargetingPolicy.AtAnyRange, completionDelegate.Execute);
                    // The default goal the entity runs meanwhile gives way to the attack, as it
                    // gives way to an order that starts.
                    GoalsComponent goalsComponent = principal.GetComponent<GoalsComponent>();
                    // The active stack is exited only when the entity is running its default goal;
                    // any other current goal is left in place and the attack goal is added without
                    // exiting first. The null and count checks guard the GetCurrentGoal
                    // comparison.
                    if (goalsComponent != null && goalsComponent.ActiveGoalStack.Count > 0 && GoalsProcessor.GetCurrentGoal(principal) == goalsComponent.DefaultGoal)
                    {
                        GoalsProcessor.ExitActiveGoalStack(principal, dependencies.EntityProcess);
                    }
                    GoalsProcessor.AddGoal(principal, attackGoal);
                }
                else
                {
                    Vector2 targetPosition;
                    // If the target position can't be found, fail the action
                    if( !accessory.TryGetValidTargetPosition2(out targetPosition) )
                    {
                        // Principal and Accessory are already stored at this point, so a later
                        // execute on this state no longer counts as the first one.
                        return ActionResult.Failure;
                    }

                     // We can use direct movement orders if we can move...
                    if( principal.HasComponent<MovementStateComponent>() )
                    {
                        Delegates.AttackActionOrderExitingDelegate completionDelegate = dependencies.DelegateService.GetDelegate<Delegates.AttackActionOrderExitingDelegate>();
                        completionDelegate.Initialize(state);
                        // An AttackMove order to the validated position, carrying the same kind of
                        // exit callback as the entity branch.
                        MoveOrderPayload attackMoveOrder = MoveOrderPayload.Reserve(targetPosition, MoveOrderType.AttackMove, completionDelegate.Execute);
                        MoveOrderPayloadProcessor.AddMoveOrderPayload(principal, attackMoveOrder);
                    }
                    else
                    {
                        // If we can't move, we already have arrived because we can't move. Complete instantly.
                        return ActionResult.Success;
                    }
                }

                // The first execute never reports success when a goal or order was issued;
                // completion is checked from the next call.
                return ActionResult.Executing;
            }

            return state.IsActionComplete();
        }
    }
}
