using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled goal that moves toward a point and engages targets found along the way: while it
    /// lasts the entity's weapons target as when moving (the targets they meet on the way), and the
    /// goal is over once the entity stands at the point.
    /// </summary>
    public sealed class AttackMoveGoal : PooledGoalBase<AttackMoveGoal>
    {
        /// <summary>
        /// Reset to zero on release so a reused goal never carries an old destination.
        /// </summary>
        private Vector2 mTargetPosition;

        /// <summary>
        /// How close to the point counts as standing at it.
        /// </summary>
        private static readonly Real kArrivalDistance = Real.Half;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AttackMoveGoal Reserve(Vector2 destination, Action<Entity<Sim>, GoalResult> onExitingCallback = null)
        {
            AttackMoveGoal goal = Reserve(onExitingCallback);
            goal.mTargetPosition = destination;
            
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
            return mTargetPosition.GetChecksum();
        }

        /// <summary>
        /// Whether the entity is done with an attack-move to the point: it has no attack-move goal
        /// to it, active or queued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DidEntityCompleteAttackMoveGoal(Entity<Sim> entity, Vector2 targetPosition)
        {
            GoalsComponent goalsComponent = entity.IsAlive ? entity.GetComponent<GoalsComponent>() : null;
            if (goalsComponent == null)
            {
                return true;
            }

            foreach (GoalBase goal in goalsComponent.ActiveGoalStack)
            {
                if (goal is AttackMoveGoal attackMoveGoal && attackMoveGoal.mTargetPosition == targetPosition)
                {
                    return false;
                }
            }

            foreach (GoalBase goal in goalsComponent.PendingGoalQueue)
            {
                if (goal is AttackMoveGoal attackMoveGoal && attackMoveGoal.mTargetPosition == targetPosition)
                {
                    return false;
                }
            }

            // An attack-move given as a move order is not over while the order waits or the mover
            // walks to its point (the order's callback tells when the walk ends).
            MoveOrderPayload moveOrder = entity.GetComponent<MoveOrderPayload>();
            if (moveOrder != null && moveOrder.MovementOrderType == MoveOrderType.AttackMove && moveOrder.MovementOrderLocation == targetPosition)
            {
                return false;
            }

            MovementStateComponent movementStateComponent = entity.GetComponent<MovementStateComponent>();
            if (movementStateComponent != null && movementStateComponent.CurrentState is MoveToPositionMovementState)
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Lets the unit open fire at what it meets while the goal lasts. OnExit puts its idle
            // targeting back, so the two methods must stay paired.
            WeaponTargetingRequestHelper.RequestDefaultTargetingState(entity, TargetingRequestType.Moving, entityProcess);

            ChooseBehaviour(entity, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (entity.IsAlive)
            {
                WeaponTargetingRequestHelper.RequestDefaultTargetingState(entity, TargetingRequestType.Idle, entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            ChooseBehaviour(entity, entityProcess);
        }

        /// <summary>
        /// At the point the goal is over. Units whose weapons hold a target they reach attack it
        /// (the weapons fire by themselves); the others move on toward the point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChooseBehaviour(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (!entity.HasComponent<PositionComponent>() || Vector2.SqrDistance(PositionComponent.GetPosition2(entity), mTargetPosition) <= kArrivalDistance * kArrivalDistance)
            {
                GoalsProcessor.SignalCurrentGoalToExit(entity);
                return;
            }

            ChooseMoveOrAttack(entity, entityProcess);
        }

        /// <summary>
        /// A weapon that holds a target in its range keeps the unit attacking; otherwise the unit
        /// moves on. Moving is the movement part's (its move goals are not built yet); once they
        /// are, this enters MoveOrderPayloadProcessor.CreateGoal(mTargetPosition,
        /// MoveOrderType.AttackMove, null) as a subgoal through PushSubGoal(entity, ...).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChooseMoveOrAttack(Entity<Sim> entity, IEventBroadcaster eventBroadcaster)
        {
            WeaponEntityArray<Sim> weaponEntityArray = entity.GetComponent<WeaponEntityArray<Sim>>();
            if (weaponEntityArray != null)
            {
                foreach (WeaponEntityArrayItem<Sim> item in weaponEntityArray.AllWeapons)
                {
                    Weapon weapon = item.WeaponEntity.GetComponent<Weapon>();
                    if (weapon != null && weapon.IsEnabled() && WeaponHelper.IsTargetInWeaponRange(item.WeaponEntity, weapon, weapon.Target))
                    {
                        return;
                    }
                }
            }
        }
    }
}
