using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Goal used to move an entity to within a range of a specific target. It will end once the target is within the range specified.
    /// </summary>
    public sealed class GetInRangeGoal : PooledGoalBase<GetInRangeGoal>
    {
        #region Fields
        public Target<Sim> Target;
        private Real mMinRange;
        private Real mMaxRange;
        private bool mIdleOnSuccess;
        private bool mExitOnArrival;
        #endregion

        #region IGoal Interface methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GetInRangeGoal ReserveWithRange(Target<Sim> target, Real minRange, Real maxRange, Action<Entity<Sim>, GoalResult> onExitingCallback = null, bool idleOnSuccess = false, bool exitOnArrival = false)
        {
            // We may want to verifying that the target is reachable as we would in other methods, but it may be useful for cases where you intend on attacking something
            // that is out of range, but provides vision to account for.
            var result = PooledGoalBase<GetInRangeGoal>.Reserve(onExitingCallback);

            result.Target = target;
            result.mMinRange = minRange;
            result.mMaxRange = maxRange;
            result.mIdleOnSuccess = idleOnSuccess;
            result.mExitOnArrival = exitOnArrival;

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Every field is reset on release so a reused goal never carries a stale target or
            // range.
            Target = new Target<Sim>();
            mMinRange = Real.Zero;
            mMaxRange = Real.Zero;
            mIdleOnSuccess = false;
            mExitOnArrival = false;

            base.OnPoolObjectReleased();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum()
        {
            // The seed is 11, as in MoveGoal. The idle and exit flags are not part of the
            // checksum.
            int hash = 11;

            hash <<= 5;
            hash = (hash * 23) + mMinRange.GetChecksum();

            hash <<= 5;
            hash = (hash * 23) + mMaxRange.GetChecksum();

            hash <<= 5;
            hash = (hash * 23) + Target.GetChecksum();

            return hash;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ShouldExitIfNotLast(Entity<Sim> entity)
        {
            return true;
        }

        /// <summary>
        /// A mover starts moving within range of the target; an entity that cannot move has
        /// nothing to do and the goal ends on its first tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            MovementStateComponent entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent))
            {
                MovementStateComponent.SetToMoveWithinRange(entity, Target, mMinRange, mMaxRange, entityProcess);
            }
        }

        /// <summary>
        /// A mover still getting in range of this goal's target stops when the goal exits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            MovementStateComponent entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent) && entityMovementComponent.CurrentState is GetInRangeToTargetMovementState)
            {
                MovementStateComponent.SetToIdle(entity, entityProcess);
            }
        }

        /// <summary>
        /// The goal is done once the mover is in range of the target, or cannot move, or its
        /// movement stopped short (it gave up). A mover in range that should idle on success is
        /// stopped first; one that exits on arrival stops there as well.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            MovementStateComponent entityMovementComponent;
            if (!entity.TryGetComponent(out entityMovementComponent))
            {
                GoalsProcessor.SignalCurrentGoalToExit(entity);
                return;
            }

            // The range is pushed again on every tick, not only on Enter.
            RangeData rangeData = entity.GetComponent<RangeData>();
            if (rangeData != null)
            {
                RangeData.Set(rangeData, mMinRange, mMaxRange, Target);
            }

            bool isInRange = rangeData != null && rangeData.InRange;
            bool hasStopped = entityMovementComponent.CurrentState is IdleMovementState;
            if (isInRange || hasStopped)
            {
                if ((mIdleOnSuccess || mExitOnArrival) && !hasStopped)
                {
                    MovementStateComponent.SetToIdle(entity, entityProcess);
                }

                GoalsProcessor.SignalCurrentGoalToExit(entity);
            }
        }
        #endregion
    }
}
