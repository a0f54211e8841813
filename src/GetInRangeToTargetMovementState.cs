namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Events;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Movement state that moves a unit until its clearance circle is within stop range of a
    /// target, finishing with Success, Failure or InvalidTarget. Instances are pooled, so all state
    /// must be set in Setup and cleared on release.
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
            base.Enter(moverEntity, payload);

            // An invalid target finishes the movement straight away. TickState then returns early
            // until the state is exited.
            if (!this.mTarget.IsValid)
            {
                moverEntity.Get<MoveSystem<Sim>>().RaiseEvent(new MovementFinishedEvent<Sim>(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.InvalidTarget));
                return;
            }

            // Discrete collision detection is only set when the mover has a collider component.
            if (moverEntity.Has<Collider>())
            {
                this.Mover.Movable.CollisionDetectionMode = CollisionDetectionMode.Discrete;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> moverEntity, MovementStatePayload payload) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TickState(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            if (this.mTarget.IsValid == false)
            {
                //Handled with a MovementFinishedEvent in a different loop
                return;
            }

            var movementComponent = this.Mover.Movable;
            var moverModifier = moverEntity.Get<MoveModifier>();
            RangeData rangeData = default;
            // Stop range is used as the target's clearance and the mover's own clearance as its
            // radius. Both circles below are built from these values.
            rangeData.TargetClearance.SetValue(this.Mover.StopRange);
            rangeData.SelfClearance.SetValue(moverModifier.OwnClearance);
            var moverCircle = new Circle(this.Mover.WorldPosition2D, rangeData.SelfClearance.Value);
            var targetCircle = new Circle(this.mTarget.Position2D, rangeData.TargetClearance.Value);

            // The range check comes before any movement. A mover that is already in range finishes
            // this tick without issuing a move command.
            MovementUtils.CalculateMovementState(movementComponent, moverCircle, targetCircle, rangeData, out bool isWithinRange, out bool isHeadingAway);
            if (isWithinRange)
            {
                moverEntity.Get<MoveSystem<Sim>>().RaiseEvent(new MovementFinishedEvent<Sim>(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.Success));
                return;
            }

            // Heading away from the target is treated as failure, not as a reason to steer back.
            if (isHeadingAway)
            {
                moverEntity.Get<MoveSystem<Sim>>().RaiseEvent(new MovementFinishedEvent<Sim>(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.Failure));
                return;
            }
            
            // Inverse stopper mode with the target clearance makes the movable stop at the range
            // edge rather than at the target centre.
            movementComponent.StopperMode = StopperMode.Inverse;
            movementComponent.Stopper = rangeData.TargetClearance;
            // Calculate movement direction based on situtation
            var movementDirection = DetermineMovementDirectionFromRangeData(rangeData, moverCircle, targetCircle);
            Command.NormalMove(moverEntity, movementDirection);
            if (this.Mover.TurnToFaceDestination)
            {
                CommandHelper.TurnToPosition(moverEntity, this.mTarget.Position2D);
            }
        }

        /// <summary>
        /// Only the target feeds the checksum, so the target must be the only state that affects
        /// the deterministic outcome.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum() => this.mTarget.GetChecksum();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 DetermineMovementDirectionFromRangeData(RangeData rangeData, Circle moverCircle, Circle targetCircle)
        {
            Vector2 direction;
            // When the circles overlap, move directly away from the target centre. When the mover
            // is nested in the target, move toward the centre. Otherwise use the direction already
            // computed for the destination.
            if (rangeData.SituationClassification == SituationClassification.Overlap1)
            {
                direction = moverCircle.Center - targetCircle.Center;
                // Safe normalisation is used because the two centres can coincide, which gives a
                // zero-length vector.
                direction = direction.GetSafeNormalized(out _, false);
            }
            else if (rangeData.SituationClassification == SituationClassification.NestedInTarget)
            {
                direction = targetCircle.Center - moverCircle.Center;
                direction = direction.GetSafeNormalized(out _, false);
            }
            else
            {
                direction = rangeData.DestinationDir;
            }
            return direction;
        }
    }
}
