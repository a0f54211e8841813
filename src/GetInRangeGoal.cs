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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.Enter(entity, entityProcess);

            // The seek target is rebuilt from Target on Enter, Tick and Exit. Removal therefore
            // relies on SeekTarget values comparing equal when built from the same target.
            Simulation.SeekTarget seekTarget = new Simulation.SeekTarget(Target);

            MovementComponent<Sim> entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent))
            {
                entityMovementComponent.AddSeekTarget(seekTarget);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Simulation.SeekTarget seekTarget = new Simulation.SeekTarget(Target);

            MovementComponent<Sim> entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent))
            {
                entityMovementComponent.RemoveSeekTarget(seekTarget);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Simulation.SeekTarget seekTarget = new Simulation.SeekTarget(Target);

            MovementComponent<Sim> entityMovementComponent;
            if (entity.TryGetComponent(out entityMovementComponent))
            {
                // The range is pushed again on every tick, not only on Enter.
                entityMovementComponent.UpdateSeekTargetRange(seekTarget, mMinRange, mMaxRange);
            }
        }
        #endregion
    }
}
