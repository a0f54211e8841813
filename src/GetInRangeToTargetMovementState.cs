namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Movement state that moves a unit until it is within the range of its RangeData from a
    /// target, finishing with Success, Failure or InvalidTarget. Instances are pooled, so all
    /// state must be set in Setup and cleared on release.
    /// </summary>
    public sealed class GetInRangeToTargetMovementState : PooledMovementStateBase<GetInRangeToTargetMovementState>
    {
        private static readonly Real kSmoothStopOfUnit;
        private Target<Sim> mTarget;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Target<Sim> target)
        {
            this.mTarget = target;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Clear the target so a pooled instance never keeps a reference to an old entity once
            // it is reused.
            this.mTarget = default;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void Enter(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            // An invalid target finishes the movement straight away. TickState then returns early
            // until the state is exited.
            if (!IsTargetValid(this.mTarget))
            {
                payload.EventBroadcaster.BroadcastEvent(MovementFinishedEvent<Sim>.GetEvent(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.InvalidTarget));
                return;
            }

            // The mover heads for the target's position along a path; the path is renewed when
            // the target moves away from its end.
            var moveDestination = MoverHelper.GetOrAttachMoveDestinationComponent(moverEntity);
            moveDestination.TerminalPosition2 = this.mTarget.GetValidatedTargetPosition2();
            moveDestination.InterimPosition2 = moveDestination.TerminalPosition2;
            moveDestination.TreatInterimAsDirection = false;

            var pathComponent = moverEntity.GetComponent<PathComponent>() ?? moverEntity.AddComponent(PathComponent.Reserve());
            pathComponent.ForcePathToWaypointValidation = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            MoverHelper.RemoveMoveDestinationComponent(moverEntity);
            var pathComponent = moverEntity.GetComponent<PathComponent>();
            if (pathComponent != null)
            {
                pathComponent.ReversedPath.Clear();
                pathComponent.ForcePathToWaypointValidation = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TickState(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            if (IsTargetValid(this.mTarget) == false)
            {
                //Handled with a MovementFinishedEvent in a different loop
                return;
            }

            var movementComponent = moverEntity.GetComponent<PathComponent>();
            RangeData rangeData = moverEntity.GetComponent<RangeData>();
            // The minimum range is kept clear around the target and the maximum range is where
            // the mover stops; a mover without range data has to reach the target itself.
            var minRange = rangeData != null ? rangeData.MinRange : Real.Zero;
            var maxRange = rangeData != null ? rangeData.MaxRange : Real.Zero;
            var moverCircle = new Circle(PositionComponent.GetPosition2(moverEntity), minRange);
            var targetCircle = new Circle(this.mTarget.GetValidatedTargetPosition2(), maxRange);

            // The range check comes before any movement. A mover that is already in range finishes
            // this tick without moving.
            CalculateMovementState(movementComponent, moverCircle, targetCircle, out bool isWithinRange, out bool isHeadingAway);
            if (rangeData != null)
            {
                rangeData.InRange = isWithinRange;
            }
            if (isWithinRange)
            {
                payload.EventBroadcaster.BroadcastEvent(MovementFinishedEvent<Sim>.GetEvent(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.Success));
                return;
            }

            // Without a path to the target the mover cannot head there; that is treated as
            // failure, not as a reason to steer back.
            if (isHeadingAway)
            {
                payload.EventBroadcaster.BroadcastEvent(MovementFinishedEvent<Sim>.GetEvent(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.Failure));
                return;
            }
            
            // The path is kept towards where the target is now.
            var moveDestination = MoverHelper.GetOrAttachMoveDestinationComponent(moverEntity);
            moveDestination.TerminalPosition2 = targetCircle.Center;

            // Calculate movement direction based on situtation
            var distance = payload.MovementSM.Attributes.MaximumSpeed * payload.RemainingTime;
            var reached = DetermineMovementDirectionFromRangeData(movementComponent, distance, moverCircle, targetCircle);
            MovementDelta.AccumulateMovementDelta(moverEntity, reached - moverCircle.Center);
        }

        /// <summary>
        /// Only the target feeds the checksum, so the target must be the only state that affects
        /// the deterministic outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum() => this.mTarget.GetChecksum();

        /// <summary>
        /// A target is valid while it is a well-formed target whose entity, if it has one, is
        /// still alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsTargetValid(Target<Sim> target)
        {
            return target.TargetIsValid && (!target.UseTargetEntity || target.TargetEntity.IsAlive);
        }

        /// <summary>
        /// In range when the mover is no nearer to the target than its minimum range (the mover
        /// circle's radius, within the reach distance) and no farther than the maximum range (the
        /// target circle's radius; the reach distance when there is none). Heading away when it is
        /// out of range and has no path left.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CalculateMovementState(PathComponent pathComponent, Circle moverCircle, Circle targetCircle, out bool isWithinRange, out bool isHeadingAway)
        {
            var distance = (targetCircle.Center - moverCircle.Center).Magnitude;
            isWithinRange = distance <= Real.Max(targetCircle.Radius, MoverHelper.kDestinationReachDistance)
                         && distance + MoverHelper.kDestinationReachDistance >= moverCircle.Radius;
            isHeadingAway = !isWithinRange && (pathComponent == null || pathComponent.ReversedPath.Count == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 DetermineMovementDirectionFromRangeData(PathComponent pathComponent, Real distance, Circle moverCircle, Circle targetCircle)
        {
            Vector2 direction;
            // When the mover is nearer than its minimum range, it moves directly away from the
            // target centre. Otherwise it walks its path towards the target and stops at the edge
            // of the maximum range.
            if ((moverCircle.Center - targetCircle.Center).Magnitude < moverCircle.Radius)
            {
                direction = moverCircle.Center - targetCircle.Center;
                // The two centres can coincide, which gives a zero-length vector; the mover then
                // backs off along X.
                direction = direction.SqrMagnitude == Real.Zero ? new Vector2(Real.One, Real.Zero) : direction.Normalized;
                var backOff = Real.Min(distance, moverCircle.Radius - (moverCircle.Center - targetCircle.Center).Magnitude);
                return moverCircle.Center + direction * backOff;
            }
            else
            {
                // The mover stops a little inside the range's edge, so rounding never leaves it
                // just outside.
                var inside = targetCircle.Radius > Real.Zero ? MoverHelper.kDestinationReachDistance / 2 : Real.Zero;
                var toEdge = (targetCircle.Center - moverCircle.Center).Magnitude - targetCircle.Radius + inside;
                return MoverHelper.StepAlongPath(pathComponent, moverCircle.Center, Real.Min(distance, Real.Max(toEdge, Real.Zero)));
            }
        }
    }
}
