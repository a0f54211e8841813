using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A pooled movement goal that keeps an entity within range of a target entity.
    /// </summary>
    public sealed class FollowGoal : PooledGoalBase<FollowGoal>
    {
        private FollowGoal.FollowState mState;

        private Entity<Sim> mTargetEntity;

        /// <summary>
        /// The distance the follower tries to keep, with the max distance as an outer limit.
        /// </summary>
        private Real mTargetDistance;

        private Real mMaxDistance;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FollowGoal Reserve(Entity<Sim> targetEntity, Real targetDist, Real maxDist, Action<Entity<Sim>, GoalResult> onExitingCallback = null)
        {
            FollowGoal goal = Reserve(onExitingCallback);
            goal.mState = FollowState.None;
            goal.mTargetEntity = targetEntity;
            goal.mTargetDistance = targetDist;
            goal.mMaxDistance = maxDist;
            return goal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // A reused goal must not keep following the old target.
            mState = FollowState.None;
            mTargetEntity = Entity<Sim>.None;
            mTargetDistance = Real.Zero;
            mMaxDistance = Real.Zero;
            base.OnPoolObjectReleased();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum()
        {
            var result = new Carbon.Core.HashCode();
            result.Append((int)mState);
            result.Append(mTargetEntity.GetChecksum());
            result.Append(mTargetDistance.GetChecksum());
            result.Append(mMaxDistance.GetChecksum());
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ExitSubGoal(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetermineStateIfValid(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetermineState(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasQueuedOrders(Entity<Sim> entity)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Follow(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Idle(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IdleAggro(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckIdleAggro(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasTargetEntity(Entity<Sim> targetEntity)
        {
            return mTargetEntity == targetEntity;
        }

        /// <summary>
        /// Values feed the checksum, so changing them changes the checksum.
        /// </summary>
        private enum FollowState : int
        {
            None = 0,
            Follow = 1,
            Idle = 2,
        }
    }
}
