using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled targeting that aims at one target, optionally offset and led by velocity. Release
    /// resets the targets and the last known position.
    /// </summary>
    public sealed class SingleTargetTargetingState : PooledTargetingStateBase<SingleTargetTargetingState>
    {
        /// <summary>
        /// Bounds for the lead time chosen in CalculateLeadingOffset: at most 1000000000 either
        /// way.
        /// </summary>
        private static readonly Q64.Real kMaxLeadingOffset = 1000000000;

        private static readonly Q64.Real kMaxLeadingOffsetNeg = -1000000000;

        private Target<Sim> mInitialTarget;

        private TargetTrackingMode mTargetTrackingMode;

        private TargetLeadingMode mTargetLeadingMode;

        private Vector3 mOffset;

        private Target<Sim> mCurrentAimAtTarget;

        /// <summary>
        /// -1 stands for "no valid position known yet" and is restored on release and on Exit.
        /// </summary>
        private Vector3 mLastKnownValidTargetEntityPosition = kNoPosition;

        private static readonly Vector3 kNoPosition = new Vector3(-1, -1, -1);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Target<Sim> initialTarget, TargetTrackingMode targetTrackingMode, TargetLeadingMode targetLeadingMode, Vector3 offset) {
            mInitialTarget = initialTarget;
            mTargetTrackingMode = targetTrackingMode;
            mTargetLeadingMode = targetLeadingMode;
            mOffset = offset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            mInitialTarget = default;
            mCurrentAimAtTarget = default;
            mLastKnownValidTargetEntityPosition = kNoPosition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetType()
        {
            return typeof(SingleTargetTargetingState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum()
        {
            // Only the initial target feeds the checksum; aim state and leading are left out of
            // the consistency record.
            return mInitialTarget.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            // The target is re-offset each time the state is entered, so Setup must run before
            // Enter.
            SetCurrentAimAtTarget(mInitialTarget);

            return TargetCandidates.From(mCurrentAimAtTarget);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            mCurrentAimAtTarget = default;
            mLastKnownValidTargetEntityPosition = kNoPosition;

            return default;
        }

        /// <summary>
        /// Note on how we infer if a projectile becomes disconnected from the target: we infer that from whether or not the target is within bounds (as it is not accessible anymore)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            // Projectiles that do not track never update their aim after Enter.
            if (mTargetTrackingMode == TargetTrackingMode.NonTracking)
            {
                return TargetCandidates.From(mCurrentAimAtTarget);
            }

            // The target counts as lost when its entity is gone or has no position.
            if (mCurrentAimAtTarget.TargetIsValid && mCurrentAimAtTarget.UseTargetEntity && (!mCurrentAimAtTarget.TargetEntity.IsAlive || !mCurrentAimAtTarget.TargetEntity.HasComponent<PositionComponent>()))
            {
                return default;
            }

            // The led position is recorded even when the target turns out to be off the grid just
            // below.
            mLastKnownValidTargetEntityPosition = CalculateTargetPositionWithLeading(entity, mCurrentAimAtTarget);

            if (!IsTargetValid(entity, payload, mCurrentAimAtTarget))
            {
                return default;
            }

            return TargetCandidates.From(mCurrentAimAtTarget);
        }

        /// <summary>
        /// We are defining the target as invalid once its position is off the map (negative
        /// coordinates)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsTargetValid(Entity<Sim> targetingEntity, TargetingStateMachinePayload payload, Target<Sim> target)
        {
            // Height is ignored.
            return target.TargetIsValid && target.TargetPosition.X >= 0 && target.TargetPosition.Z >= 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetCurrentAimAtTarget(Target<Sim> newTarget)
        {
            // Without a valid target the aim is left unchanged.
            if (!newTarget.TargetIsValid) return;

            mCurrentAimAtTarget = GetTargetWithAdjustedOffset(newTarget, mOffset);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 CalculateTargetPositionWithLeading(Entity<Sim> aimingEntity, Target<Sim> target)
        {
            var targetPosition = target.TargetPosition;

            switch (target.UseTargetEntity)
            {
                case true:
                    {
                        // A target entity that moved since the last tick is led by how far it moved.
                        if (!target.TargetEntity.TryGetComponent<PositionComponent>(out var moveComponent))
                        {
                            return targetPosition;
                        }

                        var entityMoveComponentVelocity = moveComponent.Position3 - moveComponent.PreviousPosition3;
                        var shouldLead = entityMoveComponentVelocity.LongEnough();
                        if (shouldLead)
                        {
                            targetPosition = CalculateLeadingOffset(entityMoveComponentVelocity.Magnitude, aimingEntity, target, targetPosition);
                        }
                    }
                    break;

                // A target that is not an entity leads by the aiming entity's own velocity.
                default:
                    {
                        if (aimingEntity.TryGetComponent<PositionComponent>(out var moveComponent) && (moveComponent.Position3 - moveComponent.PreviousPosition3).LongEnough())
                        {
                            targetPosition = CalculateLeadingOffset((moveComponent.Position3 - moveComponent.PreviousPosition3).Magnitude, aimingEntity, target, targetPosition);
                        }
                    }
                    break;
            }

            return targetPosition;
        }

        /// <summary>
        /// Calculate the offset caused by leading a stationary target
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector3 CalculateLeadingOffset(Q64.Real projectileSpeed, Entity<Sim> aimingEntity, Target<Sim> target, Vector3 targetPosition)
        {
            var aimingPosition = PositionComponent.GetPosition3(aimingEntity);
            var aimingFromPosition = new Vector3(aimingPosition.X, 0, aimingPosition.Z);
            // The target velocity is zero, so the target is treated as stationary.
            return CalculateLeadingOffset(aimingFromPosition, projectileSpeed, targetPosition, Vector3.Zero);
        }

        /// <summary>
        /// Calculate the offset caused by leading a moving target
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector3 CalculateLeadingOffset(Vector3 shooterPosition, Q64.Real projectileSpeed, Vector3 targetPosition, Vector3 targetVelocity)
        {
            // Solves |P + V t - S| = s t for t, giving a t² + b t + c = 0. Example: V = 0 and s =
            // 2 give a = -4, b = 0 and c equal to the squared distance.
            var a = targetVelocity.SqrMagnitude - (projectileSpeed * projectileSpeed);
            var toShooter = shooterPosition - targetPosition;
            var b = 2 * ((targetVelocity.X * toShooter.X) + (targetVelocity.Y * toShooter.Y) + (targetVelocity.Z * toShooter.Z));
            var c = toShooter.SqrMagnitude;

            // solve quadratic equation for time
            var discriminant = (b * b) - (4 * a * c); // this is the discriminant of the quadratic equation ie how many real roots the equation has
            if (discriminant < 0)
            {
                // discriminant less than 0 means no solutions
                return targetPosition;
            }

            // Square root in fixed point, which keeps results identical across clients.
            var sqrt = Q64.Real.Sqrt(discriminant);

            var root1 = (-b + sqrt) / (2 * a); // root1 = coefficient of time shot fires at + time shot takes till impact
            var root2 = (-b - sqrt) / (2 * a); // root2 = coefficient of time when shot fires - time shot takes till impact

            // Picks the smallest non-negative time; with both roots negative the lead is 0 and the
            // target position comes back unchanged.
            Q64.Real ChooseRoot(Q64.Real root1, Q64.Real root2)
            {
                if (root1 < 0 && root2 < 0)
                {
                    return 0;
                }

                if (root1 < 0)
                {
                    return root2;
                }

                if (root2 < 0)
                {
                    return root1;
                }

                return Q64.Real.Min(root1, root2);
            }

            // Without a quadratic term the time cannot be solved for; the target is not led.
            if (a == 0)
            {
                return targetPosition;
            }

            var chosenRoot = ChooseRoot(root1, root2);
            chosenRoot = Q64.Real.Min(kMaxLeadingOffset, chosenRoot);
            chosenRoot = Q64.Real.Max(kMaxLeadingOffsetNeg, chosenRoot);

            // With zero target velocity the lead is always zero, whatever root was chosen.
            var solvedLead = targetVelocity * chosenRoot;
            return targetPosition + solvedLead;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Target<Sim> GetTargetWithAdjustedOffset(Target<Sim> target, Vector3 offset)
        {
            switch (target.UseTargetEntity)
            {
                case false:
                    // The offset is applied and the result is flattened to the ground, so the
                    // height part of the offset is dropped for positions.
                    var position = target.TargetPosition + offset;
                    return Target<Sim>.Create(new Vector2(position.X, position.Z));

                case true:
                    if (!target.TargetEntity.IsValid)
                    {
                        throw new InvalidOperationException("Invalid target");
                    }

                    // Entity targets reject any height offset rather than dropping it.
                    if (offset.Y != 0)
                    {
                        throw new InvalidOperationException("Height offsets are not supported for entity targets");
                    }

                    return offset.LongEnough() ? Target<Sim>.Create(target.TargetEntity, offset) : target;
            }
        }
    }
}
