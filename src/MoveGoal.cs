using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Goal used to navigate an Entity to a position. It will end when the Entity has arrived at its destination.
    /// </summary>
    public sealed class MoveGoal : PooledGoalBase<MoveGoal>
    {
        #region Fields
        Vector2 mTargetPosition;
        MoveOrderType mMoveOrderType;
        #endregion

        #region IGoal Interface methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MoveGoal Reserve(Vector2 targetPosition, Action<Entity<Sim>, GoalResult> onExitedCallback = null)
        {
            return Reserve(targetPosition, MoveOrderType.BasicMove, onExitedCallback);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MoveGoal Reserve(Vector2 targetPosition, MoveOrderType moveOrderType, Action<Entity<Sim>, GoalResult> onExitedCallback = null)
        {
            // Nothing to verify as destination positions should always be reachable.
            var result = PooledGoalBase<MoveGoal>.Reserve(onExitedCallback);

            result.mTargetPosition = targetPosition;
            result.mMoveOrderType = moveOrderType;

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Cleared so a pooled goal does not keep its old destination.
            mTargetPosition = Vector2.zero;
            mMoveOrderType = MoveOrderType.BasicMove;

            base.OnPoolObjectReleased();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum()
        {
            int hash = 11;

            hash <<= 5;
            hash = (hash * 23) + mTargetPosition.GetChecksum();

            return hash;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ShouldExitIfNotLast(Entity<Sim> entity)
        {
            return true;
        }

        /// <summary>
        /// The move is ordered as a move order payload, which the mover takes up this same tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            MoveOrderPayload seekTarget = MoveOrderPayload.Reserve(mTargetPosition, mMoveOrderType, null);

            MovementStateComponent entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent))
            {
                MoveOrderPayloadProcessor.AddMoveOrderPayload(entity, seekTarget);
            }
            else
            {
                seekTarget.Release();
            }
        }

        /// <summary>
        /// A mover still on its way to this goal's position, or still holding its order, is
        /// stopped when the goal exits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            MoveOrderPayload seekTarget = entity.GetComponent<MoveOrderPayload>();
            if (seekTarget != null && seekTarget.MovementOrderLocation == mTargetPosition)
            {
                entity.RemoveComponent<MoveOrderPayload>();
                seekTarget.Release();
            }

            MovementStateComponent entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent) && entityMovementComponent.CurrentState is MoveToPositionMovementState)
            {
                MovementStateComponent.SetToIdle(entity, entityProcess);
            }
        }

        /// <summary>
        /// The goal is done once its order was taken up and the mover is idle again. Debug
        /// builds also check that the mover goes where the goal sent it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            AssertEntityIsMovingToCorrectTarget(entity, mTargetPosition);

            if (!entity.HasComponent<MoveOrderPayload>() && EntityStateHelper.IsIdling(entity, IdleConditionsFilter.Movement))
            {
                GoalsProcessor.SignalCurrentGoalToExit(entity);
            }
        }

        /// <summary>
        /// Skips the check when either component is missing, when there is no path, or when the
        /// path state is not Complete, because only a complete path should end at the mover's
        /// destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertEntityIsMovingToCorrectTarget(Entity<Sim> entity, Vector2 targetPosition)
        {
            MoveDestination movementComponent;
            if(!entity.TryGetComponent<MoveDestination>(out movementComponent))
            {
                return;
            }

            PathComponent pathfindingComponent;
            if(!entity.TryGetComponent<PathComponent>(out pathfindingComponent))
            {
                return;
            }

            // Only ensure the destination on complete paths.
            if (VGPathFinder.GetStatus(pathfindingComponent) != PathfindingStatus.Complete)
            {
                return;
            }

            Assert.IsTrue(pathfindingComponent.ReversedPath[0].Position == movementComponent.TerminalPosition2, "MOGO target inconsistent. {0} should be going to {1} first, but is going to {2}",
                entity, movementComponent.TerminalPosition2, pathfindingComponent.ReversedPath[0].Position);
        }
        #endregion
    }
}
