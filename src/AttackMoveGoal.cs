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
    /// lasts the entity's weapons target as when moving (the targets they meet on the way), the
    /// entity stops while a weapon holds a target in its range and goes on once none does, and the
    /// goal is over once the entity stands at the point (or its walk there ends).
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

        /// <summary>
        /// Whether the goal has the entity walking to the point: set when it orders the walk,
        /// cleared when it stops the entity to fight.
        /// </summary>
        private bool mMoveOrdered;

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
            mMoveOrdered = false;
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

                // A walk the goal ordered does not outlive it.
                if (mMoveOrdered)
                {
                    StopMoving(entity, entityProcess);
                }
            }
            mMoveOrdered = false;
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
                // The walk's last steps to the point are left to the mover.
                mMoveOrdered = false;
                GoalsProcessor.SignalCurrentGoalToExit(entity);
                return;
            }

            ChooseMoveOrAttack(entity, entityProcess);
        }

        /// <summary>
        /// A weapon that holds a target in its range keeps the unit attacking: it stops where it
        /// stands while its weapons fire. Otherwise the unit moves on toward the point, through a
        /// move order its mover takes up this same tick. A walk that ended by itself without the
        /// unit at the point (the point cannot be reached any nearer) ends the goal.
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
                    Target<Sim> target = weapon != null ? weapon.Target : Target<Sim>.None;
                    bool targetAlive = target.TargetIsValid && (!target.UseTargetEntity || (target.TargetEntity.IsAlive && !VitalsProcessor.IsFlaggedForDeletion(target.TargetEntity)));
                    if (targetAlive && weapon.IsEnabled() && WeaponHelper.IsTargetInWeaponRange(item.WeaponEntity, weapon, target))
                    {
                        if (mMoveOrdered)
                        {
                            StopMoving(entity, eventBroadcaster);
                            mMoveOrdered = false;
                        }
                        return;
                    }
                }
            }

            // Without a mover the unit cannot go on; it stays and fights what comes.
            if (!entity.HasComponent<MovementStateComponent>())
            {
                return;
            }

            if (mMoveOrdered)
            {
                if (IsMoving(entity))
                {
                    return;
                }

                GoalsProcessor.SignalCurrentGoalToExit(entity);
                return;
            }

            MoveOrderPayloadProcessor.AddMoveOrderPayload(entity, MoveOrderPayload.Reserve(mTargetPosition, MoveOrderType.BasicMove, null));
            mMoveOrdered = true;
        }

        /// <summary>
        /// Whether the unit's walk to the point is under way: its move order waits, or its mover
        /// moves to a position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsMoving(Entity<Sim> entity)
        {
            MoveOrderPayload moveOrder = entity.GetComponent<MoveOrderPayload>();
            if (moveOrder != null && moveOrder.MovementOrderLocation == mTargetPosition)
            {
                return true;
            }

            MovementStateComponent movementStateComponent = entity.GetComponent<MovementStateComponent>();
            return movementStateComponent != null && movementStateComponent.CurrentState is MoveToPositionMovementState;
        }

        /// <summary>
        /// The unit's walk to the point stops: a move order that still waits is dropped, and a
        /// mover under way goes idle where it stands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StopMoving(Entity<Sim> entity, IEventBroadcaster eventBroadcaster)
        {
            MoveOrderPayload moveOrder = entity.GetComponent<MoveOrderPayload>();
            if (moveOrder != null && moveOrder.MovementOrderLocation == mTargetPosition)
            {
                entity.RemoveComponent<MoveOrderPayload>();
                moveOrder.Release();
            }

            MovementStateComponent movementStateComponent = entity.GetComponent<MovementStateComponent>();
            if (movementStateComponent != null && movementStateComponent.CurrentState is MoveToPositionMovementState)
            {
                MovementStateComponent.SetToIdle(entity, eventBroadcaster);
            }
        }
    }
}
