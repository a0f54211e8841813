using Carbon.Attributes;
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
        #endregion

        #region IGoal Interface methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MoveGoal Reserve(Vector2 targetPosition, Action<Entity<Sim>, GoalResult> onExitedCallback = null)
        {
            // Nothing to verify as destination positions should always be reachable.
            var result = PooledGoalBase<MoveGoal>.Reserve(onExitedCallback);

            result.mTargetPosition = targetPosition;

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Cleared so a pooled goal does not keep its old destination.
            mTargetPosition = Vector2.zero;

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.Enter(entity, entityProcess);

            Simulation.SeekTarget seekTarget = new Simulation.SeekTarget(mTargetPosition);

            MovementComponent<Sim> entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent))
            {
                entityMovementComponent.AddSeekTarget(seekTarget);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Simulation.SeekTarget seekTarget = new Simulation.SeekTarget(mTargetPosition);

            MovementComponent<Sim> entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent))
            {
                entityMovementComponent.RemoveSeekTarget(seekTarget);
            }
        }

        /// <summary>
        /// Debug-only: release builds do nothing on Tick. Arrival is left to the base goal and the
        /// movement component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            AssertEntityIsMovingToCorrectTarget(entity, mTargetPosition);
        }

        /// <summary>
        /// Skips the check when either component is missing, when there is no path, or when the
        /// path state is not Valid, because only a complete path should end at the goal's position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertEntityIsMovingToCorrectTarget(Entity<Sim> entity, Vector2 targetPosition)
        {
            MovementComponent<Sim> movementComponent;
            if(!entity.TryGetComponent<MovementComponent<Sim>>(out movementComponent))
            {
                return;
            }

            PathfindingComponent<Sim> pathfindingComponent;
            if(!entity.TryGetComponent<PathfindingComponent<Sim>>(out pathfindingComponent))
            {
                return;
            }

            SimPathFinder.Position<Sim> target;
            Vector2 pathfindingDest;
            SimPathFinder.PositionState positionState;
            if (pathfindingComponent.GetPath(out target, out pathfindingDest, out positionState) == false)
            {
                return;
            }

            // Only ensure the destination on complete paths.
            if (positionState != SimPathFinder.PositionState.Valid)
            {
                return;
            }

            ASSERT_FMT.IsTrue(movementComponent.TargetPosition == targetPosition, "MOGO target inconsistent. {0} should be going to {1} first, but is going to {2}",
                entity, targetPosition, movementComponent.TargetPosition);
        }
        #endregion
    }
}
