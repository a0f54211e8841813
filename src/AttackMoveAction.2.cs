/*
 * Puts an entity into attack mode and gives it a movement goal toward the accessory target,
 * tracking the goals it adds in the state. Execute rejects immobile entities. It picks an
 * entity-follow goal when the target resolves to an entity and an attack-move goal toward the
 * location otherwise, then registers the state's cached handler for goal exits. When a goal exits
 * with the matching completion result, the handler turns attack mode off and removes every goal
 * this state recorded.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Entities.Goals;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Attack Move Action. Sets Entities into Attack Mode and sets them to move towards a location
    /// </summary>
    /// <seealso cref="AccessoryActionBase{State, TActionProvider}" />
    public sealed partial class AttackMoveAction : AccessoryActionBase<AttackMoveAction.State, AttackMoveActionProvider>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            // Each acquired state gets a fresh list, so goals from an earlier use of a pooled
            // state are not carried over.
            state.Goals = new List<Goal>();
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override ActionResult OnExecute(State state, Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // Only the principal, as goal owner, and the accessory, as move target, are passed on.
            // The context, dependencies and thread are not used.
            return Execute(state, principal, accessory);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ActionResult Execute(State state, Entity<Sim> goalOwner, Target<Sim> moveTarget)
        {
            var entityMovementData = goalOwner.Data.Get<EntityMovementData>();

            // An immobile entity fails without any change to its attack state or goals.
            if (entityMovementData.MobilityType == EntityMobilityType.Immobile)
            {
                return ActionResult.FailureResult;
            }

            Goal goal = null;

            var entityTarget = moveTarget.ToEntityTarget();
            // A target that does not resolve to an entity skips this block and falls through to
            // the location goal.
            if (entityTarget != Entity<Sim>.Null)
            {
                var entityFollowEscortData = goalOwner.Data.Get<EntityFollowEscortData>();

                var isMultiSelectionNonOwnerFork = entityFollowEscortData.IsMultiSelectionNonOwnerFork;
                var isWithinGoalOwnerBackgroundForkStack = entityFollowEscortData.IsWithinGoalOwnerBackgroundForkStack;

                // Always fork erase if entty isn't part of a fork (Multi Selection or Background)
                var targetEntityGoal = new TargetEntityMovementGoal(
                    moveTarget.GetEntityTarget(),
                    followEraseForkMode: FollowGoalErasePolicy.AlwaysEraseGoal,
                    failedAssociationGoalErasePolicy: AssociationGoalErasePolicy.EraseOnAllReasons);

                goal = targetEntityGoal;

                // Forked entities only switch attack mode on and return. The entity goal built
                // above is discarded and nothing is recorded in state.Goals, so OnGoalExiting has
                // nothing to remove for them.
                if (isMultiSelectionNonOwnerFork ||
                    isWithinGoalOwnerBackgroundForkStack)
                {
                    entityMovementData.ChangeAttackState(true);
                    return ActionResult.SuccessResult;
                }
            }

            // The location is computed even for entity targets because SetMoveLocation below needs
            // it in both cases.
            var locationTarget = moveTarget.ToLocationTarget();
            // goal is still null only when the target had no entity, so location targets get an
            // AttackMoveGoal.
            if (goal == null)
            {
                goal = new AttackMoveGoal(locationTarget);
            }

            // PlayerOrderLinear clears all existing goals first, so the new goal replaces earlier
            // ones. Under other priorities the new goal is added alongside them.
            if (entityMovementData.OrderPriority == MovementGoalPriority.PlayerOrderLinear)
            {
                entityMovementData.ClearAllGoals();
            }

            entityMovementData.ChangeAttackState(true);
            entityMovementData.AddGoal(goal);
            entityMovementData.SetMoveLocation(locationTarget, detectEntities: true);
            // The handler is the delegate cached in the State constructor, so every Execute on
            // this state registers the same instance.
            entityMovementData.AddGoalExitingCompletedCallback(state.GoalExitingHandler);
            state.Goals.Add(goal);

            return ActionResult.SuccessResult;
        }

        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
                // Caching the delegate once avoids allocating a new delegate each time Execute
                // registers it.
                GoalExitingHandler = OnGoalExiting;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void OnGoalExiting(Entity<Sim> entity, GoalResult goalResult)
            {
                // Any other goal result leaves attack mode and the goals untouched.
                var isCompletedBecauseTargetFound = goalResult == GoalResult.GoalCompletedReason2;
                if (!isCompletedBecauseTargetFound)
                {
                    return;
                }

                var entityMovementData = entity.Data.Get<EntityMovementData>();

                // Disable Attack Mode
                entityMovementData.ChangeAttackState(false);

                // Remove this action's Goals
                for (var i = 0; i < Goals.Count; i++)
                {
                    // Only the goals this state recorded are removed, and they are removed
                    // immediately.
                    entityMovementData.RemoveGoalImmediate(Goals[i]);
                }

                // Clearing the list keeps a later exit or checksum from seeing goals that were
                // already removed.
                Goals.Clear();

                GoalExitingHandler -= OnGoalExiting;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                var hash = base.GetChecksum();

                unchecked
                {
                    // The hash depends on the order and count of goals. An empty list leaves the
                    // base hash unchanged.
                    for (int i = 0; i < Goals.Count; i++)
                    {
                        hash = (hash * 23) + Goals[i].GetHashCode();
                    }
                }

                return hash;
            }
        }
    }
}
