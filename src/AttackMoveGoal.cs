using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled goal that moves toward a point and engages targets found along the way. It stays
    /// queued (IsPersisting) until something exits it.
    /// </summary>
    public sealed class AttackMoveGoal : PooledGoalBase<AttackMoveGoal>
    {
        /// <summary>
        /// Reset to zero on release so a reused goal never carries an old destination.
        /// </summary>
        private Vector2 mTargetPosition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AttackMoveGoal Reserve(Vector2 destination, Action<Entity<Sim>, GoalResult> onExitingCallback = null)
        {
            AttackMoveGoal goal = Reserve();
            goal.mTargetPosition = destination;
            goal.OnExitCallback = onExitingCallback;
            goal.IsPersisting = true;
            
            return goal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            mTargetPosition = Vector2.Zero;
            base.OnPoolObjectReleased();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum()
        {
            // The destination is part of the checksum, so two goals that differ only by target
            // position compare as different.
            return base.GetChecksum() ^ mTargetPosition.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var goalTargetComponent = entity.GetComponent<GoalTargetComponent>();
            // Starts by targeting the ground point; after this, Tick re-chooses behaviour whenever
            // HasTarget becomes false.
            goalTargetComponent.Target = new GoalTarget(mTargetPosition);

            var entityAttributesComponent = entity.GetComponent<EntityAttributesComponent>();
            // Lets the unit open fire without being hit first while the goal lasts. OnExit puts
            // this back, so the two methods must stay paired.
            if (entityAttributesComponent.TryGetAttributes(out RangedAttackAttributes rangedAttackAttributes))
                rangedAttackAttributes.RetaliateOnly = false;
            if (entityAttributesComponent.TryGetAttributes(out MeleeAttackAttributes meleeAttackAttributes))
                meleeAttackAttributes.RetaliateOnly = false;

            ChooseBehaviour(entity, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var entityAttributesComponent = entity.GetComponent<EntityAttributesComponent>();
            if (entityAttributesComponent.TryGetAttributes(out RangedAttackAttributes rangedAttackAttributes))
                rangedAttackAttributes.RetaliateOnly = true;
            if (entityAttributesComponent.TryGetAttributes(out MeleeAttackAttributes meleeAttackAttributes))
                meleeAttackAttributes.RetaliateOnly = true;
            
            var goalTargetComponent = entity.GetComponent<GoalTargetComponent>();
            goalTargetComponent.HasTarget = false;
            // Releases range data that ChooseMoveOrAttack may have attached; a range listener
            // could otherwise outlive the goal.
            entity.GetComponent<RangeData>().SafeRelease();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var cmp = entity.GetComponent<GoalTargetComponent>();
            if (cmp.HasTarget == false)
            {
                ChooseBehaviour(entity, entityProcess);
            }
        }

        /// <summary>
        /// Ranged units first search for a target. Melee units go straight to move-or-attack. Units
        /// with neither attack do nothing here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChooseBehaviour(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var entityAttributesComponent = entity.GetComponent<EntityAttributesComponent>();
            if (entityAttributesComponent.HasAttributes<RangedAttackAttributes>())
            {
                AcquireTargetGoal combatGoal = AcquireTargetGoal.Reserve();
                combatGoal.TargetSearchType = TargetSearchType.Order;
                // On success GoalTargetComponent holds the found entity. On failure it falls back
                // to moving toward the attack-move point. Any other result leaves things
                // unchanged.
                combatGoal.OnExitCallback = (localEntityFromClosure, result) =>
                {
                    if (result == GoalResult.Success)
                    {
                        ChooseMoveOrAttack(localEntityFromClosure, eventBroadcaster: entityProcess.EventBroadcaster);
                    }
                    else if (result == GoalResult.Failure)
                    {
                        var goalTargetComponent = localEntityFromClosure.GetComponent<GoalTargetComponent>();
                        goalTargetComponent.Target = new GoalTarget(mTargetPosition);
                        AiGoals.Enter.Move(localEntityFromClosure, mTargetPosition);
                    }
                };

                // Queued as a separate locked-in goal; the callback above runs when that goal
                // exits.
                entity.Sim.EnqueueGoal(entity, combatGoal, GoalPriority.NormalLockedIn);
            }
            else if (entityAttributesComponent.HasAttributes<MeleeAttackAttributes>())
            {
                ChooseMoveOrAttack(entity, entityProcess.EventBroadcaster);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChooseMoveOrAttack(Entity<Sim> entity, IEventBroadcaster eventBroadcaster)
        {
            var entityAttributesComponent = entity.GetComponent<EntityAttributesComponent>();
            if (entityAttributesComponent.TryGetAttributes(out RangedAttackAttributes rangedAttackAttributes))
            {
                // Assumes Target holds an entity here, because this path is only reached after a
                // successful search. A melee unit reaching this method has no ranged attributes
                // and goes to the else branch.
                Entity<Sim> target = entity.GetComponent<GoalTargetComponent>().Target.Entity;
                AiGoals.Enter.AttackTarget(entity, target);

                EntityGoalCompletedEvent _event = target.Sim.EntityGoalCompletedEventPool.Reserve().Initialize(target, GoalResult.Success);
                // The event fires once the target is within attack radius. If the listener is not
                // attached, nobody owns the event, so it is returned to the pool right away.
                if (!SimGlobal.AttachRangeListener(entity, DolphinRange.INSTANCE, target, rangedAttackAttributes.Scope.AttackRadius, _event, eventBroadcaster))
                {
                    _event.Release();
                }
            }
            else
            {
                AiGoals.Enter.Move(entity, mTargetPosition);
            }
        }
    }
}
