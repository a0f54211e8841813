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
            // The follower starts by finding where it stands to its leader.
            DetermineStateIfValid(entity, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // A follower still closing in on its leader stops where it is.
            MovementStateComponent movementSM;
            if (mState == FollowState.Follow && entity.TryGetComponent(out movementSM) && movementSM.CurrentState is GetInRangeToTargetMovementState)
            {
                MovementStateComponent.SetToIdle(entity, entityProcess);
            }
            mState = FollowState.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ExitSubGoal(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Back from a sub-goal the follower may stand anywhere: it looks again from scratch.
            mState = FollowState.None;
            DetermineStateIfValid(entity, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Following never ends by itself: an order queued behind it takes over.
            if (HasQueuedOrders(entity))
            {
                GoalsProcessor.SignalCurrentGoalToExit(entity);
                return;
            }

            DetermineStateIfValid(entity, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetermineStateIfValid(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // A leader that is gone (or a follower or leader without a position) ends the goal.
            if (!mTargetEntity.IsAlive || !mTargetEntity.HasComponent<PositionComponent>() || !entity.HasComponent<PositionComponent>())
            {
                GoalsProcessor.SignalCurrentGoalToExit(entity);
                return;
            }

            DetermineState(entity, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetermineState(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Real distance = (PositionComponent.GetPosition2(mTargetEntity) - PositionComponent.GetPosition2(entity)).Magnitude;

            switch (mState)
            {
                case FollowState.None:
                    // Farther than the distance to keep, the follower closes in; otherwise it
                    // waits where it is.
                    if (distance > mTargetDistance)
                    {
                        Follow(entity, entityProcess);
                    }
                    else
                    {
                        Idle(entity, entityProcess);
                    }
                    break;

                case FollowState.Idle:
                    // An idle follower sets off again only once the leader is past the maximum
                    // distance.
                    if (distance > mMaxDistance)
                    {
                        Follow(entity, entityProcess);
                    }
                    else
                    {
                        CheckIdleAggro(entity, entityProcess);
                    }
                    break;

                case FollowState.Follow:
                    // Within the distance to keep, the follower stops; else it goes on after the
                    // leader.
                    if (distance <= mTargetDistance)
                    {
                        Idle(entity, entityProcess);
                    }
                    else
                    {
                        Follow(entity, entityProcess);
                    }
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasQueuedOrders(Entity<Sim> entity)
        {
            AbilityOrdersComponent abilityOrders;
            return entity.TryGetComponent(out abilityOrders) && abilityOrders.OrderQueue.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Follow(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mState = FollowState.Follow;

            // The mover gets in range of the leader (it tracks the leader as it moves); a mover
            // already doing so is left to it.
            MovementStateComponent movementSM;
            if (!entity.TryGetComponent(out movementSM))
            {
                return;
            }
            RangeData rangeData = entity.GetComponent<RangeData>();
            bool followingLeader = movementSM.CurrentState is GetInRangeToTargetMovementState
                && rangeData != null && rangeData.Target.UseTargetEntity && rangeData.Target.TargetEntity == mTargetEntity;
            if (!followingLeader)
            {
                MovementStateComponent.SetToMoveWithinRange(entity, Target<Sim>.Create(mTargetEntity), Real.Zero, mTargetDistance, entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Idle(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mState = FollowState.Idle;

            // The follower stops where it is.
            MovementStateComponent movementSM;
            if (entity.TryGetComponent(out movementSM) && !(movementSM.CurrentState is IdleMovementState))
            {
                MovementStateComponent.SetToIdle(entity, entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IdleAggro(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // In aggro the follower is left to fight where it is: it stays idle for the follow
            // and its movement is not stopped.
            mState = FollowState.Idle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckIdleAggro(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // An idle follower whose aggro took it up is left to it; otherwise it stays put.
            AggroComponent aggro;
            if (entity.TryGetComponent(out aggro) && aggro.CurrentAggroState != AggroState.NotInAggro)
            {
                IdleAggro(entity, entityProcess);
            }
            else
            {
                Idle(entity, entityProcess);
            }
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
