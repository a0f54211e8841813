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
        private Vector3 mLastKnownValidTargetEntityPosition = -1;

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
            mLastKnownValidTargetEntityPosition = -1;

            base.OnPoolObjectReleased();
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
            mLastKnownValidTargetEntityPosition = -1;

            return default;
        }

        /// <summary>
        /// Note on how we infer if a projectile becomes disconnected from the target: we infer that from whether or not the target is within bounds (as it is not accessible anymore)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload)
        {
            // Projectiles homing on the previous position never update their aim after Enter.
            if (mTargetTrackingMode == TargetTrackingMode.HomePreviousPosition)
            {
                return default;
            }

            // The target counts as lost when its entity cannot be resolved or has no board surface
            // component.
            if (!mCurrentAimAtTarget.Entity.TryGetRef<Sim>(out var entityRef) || !entityRef.Resolve(payload.Database, WeakTarget<Sim>.Label).TryLookup(payload.Database, out var entityTarget) || entityTarget == null || !entityTarget.TryGetComponent<BoardFlatSurfaceComponent>(out var boardFlatSurfaceComponent) || boardFlatSurfaceComponent == null)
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
        /// We are defining the target as invalid once its position is off the grid
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsTargetValid(Entity<Sim> targetingEntity, TargetingStateMachinePayload payload, Target<Sim> target)
        {
            // Grid bounds are half-open: x in [0, Width) and z in [0, Depth). Height is ignored.
            return target.Position.x >= 0 && target.Position.z >= 0 && target.Position.x < payload.GridRect.Width && target.Position.z < payload.GridRect.Depth;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetCurrentAimAtTarget(Target<Sim> newTarget)
        {
            var projTemplateComp = this.TargetingStateMachine.BackingVM.Entity.GetComponent<ProjectileTemplateComponent>();
            // Without a projectile template on the backing entity the aim is left unchanged.
            if (projTemplateComp == null) return;

            mCurrentAimAtTarget = GetTargetWithAdjustedOffset(newTarget, mOffset);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 CalculateTargetPositionWithLeading(Entity<Sim> aimingEntity, Target<Sim> target)
        {
            var targetPosition = target.Position;

            switch (target.Type)
            {
                case TargetType.Entity:
                    {
                        if (!target.TryGetEntityRef(out var entityRef) || !entityRef.Resolve(aimingEntity.DB, WeakTarget<Sim>.Label).TryLookup(aimingEntity.DB, out var entityToCheck) || entityToCheck == null || !entityToCheck.TryGetComponent<MoveComponent>(out var moveComponent))
                        {
                            return targetPosition;
                        }

                        var entityMoveComponentVelocity = moveComponent.Velocity;
                        // When the entity has no velocity, the velocity of its last tile-move
                        // intent is used instead; 0 when there are no intents.
                        var tileMoveComponentVelocity = moveComponent.OccupationIntent.TileMoveForwardIntents.Count > 0 ? moveComponent.OccupationIntent.TileMoveForwardIntents[moveComponent.OccupationIntent.TileMoveForwardIntents.Count - 1].Velocity : 0;
                        var shouldLead = (entityMoveComponentVelocity != 0) || (entityMoveComponentVelocity == 0 && tileMoveComponentVelocity != 0);
                        if (shouldLead)
                        {
                            targetPosition = CalculateLeadingOffset(entityMoveComponentVelocity == 0 ? tileMoveComponentVelocity : entityMoveComponentVelocity, aimingEntity, target, targetPosition);
                        }
                    }
                    break;

                // A target that is not an entity leads by the aiming entity's own velocity.
                default:
                    {
                        if (aimingEntity.TryGetComponent<MoveComponent>(out var moveComponent) && moveComponent.Velocity != 0)
                        {
                            targetPosition = CalculateLeadingOffset(moveComponent.Velocity, aimingEntity, target, targetPosition);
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
            var aimingFromPosition = new Vector3(aimingEntity.Transform.Position.x, 0, aimingEntity.Transform.Position.z);
            // The target velocity is the direction times 0, so the target is treated as
            // stationary.
            return CalculateLeadingOffset(aimingFromPosition, projectileSpeed, targetPosition, target.Direction * 0);
        }

        /// <summary>
        /// Calculate the offset caused by leading a moving target
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector3 CalculateLeadingOffset(Vector3 shooterPosition, Q64.Real projectileSpeed, Vector3 targetPosition, Vector3 targetVelocity)
        {
            // Solves |P + V t - S| = s t for t, giving a t² + b t + c = 0. Example: V = 0 and s =
            // 2 give a = -4, b = 0 and c equal to the squared distance.
            var a = targetVelocity.sqrMagnitude - (projectileSpeed * projectileSpeed);
            var b = 2 * Vector3.Dot(targetVelocity, shooterPosition - targetPosition);
            var c = (shooterPosition - targetPosition).sqrMagnitude;

            // solve quadratic equation for time
            var discriminant = (b * b) - (4 * a * c); // this is the discriminant of the quadratic equation ie how many real roots the equation has
            if (discriminant < 0)
            {
                // discriminant less than 0 means no solutions
                return targetPosition;
            }

            // Square root evaluated at gameplay tolerance, which keeps fixed-point results
            // identical across clients.
            Q64.Math.Sqrt(discriminant, Q64.Tolerance.Gameplay).Cook(out var sqrt);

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

                return Q64.Math.Min(root1, root2);
            }

            var chosenRoot = ChooseRoot(root1, root2);
            chosenRoot = Q64.Math.Min(kMaxLeadingOffset, chosenRoot);
            chosenRoot = Q64.Math.Max(kMaxLeadingOffsetNeg, chosenRoot);

            // With zero target velocity the lead is always zero, whatever root was chosen.
            var solvedLead = chosenRoot * targetVelocity;
            return targetPosition + solvedLead;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Target<Sim> GetTargetWithAdjustedOffset(Target<Sim> target, Vector3 offset)
        {
            switch (target.Type)
            {
                case TargetType.Position:
                    // The offset is applied and the result is flattened to 2D, so the height part
                    // of the offset is dropped for positions.
                    return new Target<Sim>((target.Position + offset).To2D());

                case TargetType.Entity:
                    if (!target.TryGetEntityRef(out var entityRef))
                    {
                        throw new InvalidOperationException("Invalid target");
                    }

                    // Entity targets reject any height offset rather than dropping it.
                    if (!offset.DimensionY.IsZero())
                    {
                        throw new InvalidOperationException("Height offsets are not supported for entity targets");
                    }

                    return new Target<Sim>((target.Position + offset).To2D(), target.Direction, default, entityRef);
            }

            // Target types other than position and entity keep their original target and ignore
            // the offset.
            return target;
        }
    }
}
