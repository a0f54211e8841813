namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;
    using Vector3 = Carbon.Core.Numerics.Q64.Vector3;

    /// <summary>
    /// Immutable arguments for a move-to-position order. ArrivalType chooses whether the mover's
    /// height also counts toward its arrival radius.
    /// </summary>
    public struct MoveToPositionParameters
    {
        public readonly Vector3 MoveToPosition3D;
        public readonly Dimensions ArrivalType;
        public readonly bool StopOnOverlap;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MoveToPositionParameters(Vector3 moveToPosition3D, Dimensions arrivalType, bool stopOnOverlap)
        {
            this.MoveToPosition3D = moveToPosition3D;
            this.ArrivalType = arrivalType;
            this.StopOnOverlap = stopOnOverlap;
        }
    }

    /// <summary>
    /// Movement state that moves a unit toward a fixed point. It finishes with Failure as soon as
    /// the mover is no longer headed there.
    /// </summary>
    public sealed class MoveToPositionMovementState : PooledMovementStateBase<MoveToPositionMovementState>
    {
        private MoveToPositionParameters mMoveParameters;
        public MoveToPositionParameters MoveParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mMoveParameters; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mMoveParameters = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(MoveToPositionParameters moveParameters)
        {
            this.mMoveParameters = moveParameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            this.mMoveParameters = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void Enter(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            base.Enter(moverEntity, payload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            // On exit, path to the zero vector so the previous path order does not carry on after
            // this state ends.
            Command.Pathto(moverEntity, Vector2.Zero);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TickState(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            var moveParameters = this.MoveParameters;

            // Calculate if we arrived at destination
            var moverModifier = moverEntity.Get<MoveModifier>();
            var moverSelfClearance = moverModifier.OwnClearance;
            if (moveParameters.ArrivalType == Dimensions.Type3D)
            {
                // For 3D arrival the radius becomes the larger of clearance and base height, so a
                // tall unit counts as arrived earlier.
                moverSelfClearance.SetToMax(moverModifier.OwnHeight.BaseValue);
            }
            var moverCircle = new Circle(this.Mover.WorldPosition2D, moverSelfClearance);

            var movementComponent = this.Mover.Movable;            
            // The heading test uses the mover radius as tolerance. Failing it ends the movement
            // instead of re-pathing.
            if (movementComponent.IsHeadedTowards(moveParameters.MoveToPosition3D.To2D(), moverCircle.Radius))
            {
                movementComponent.StopperMode = StopperMode.NoClearance;
                // Stopping on overlap uses a zero stopper. Otherwise the stopper is the radius
                // minus half the minimum overlap. For example, radius 2 and overlap 1 give 1.5.
                movementComponent.Stopper = 
                    (this.Mover.StopOnOverlap || moveParameters.StopOnOverlap)? 
                    Real.Zero :
                    moverCircle.Radius - (this.Mover.MinimumOverlap * Real.Half);
            }
            else
            {
                moverEntity.Get<MoveSystem<Sim>>().RaiseEvent(new MovementFinishedEvent<Sim>(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.Failure));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum() => this.MoveParameters.GetChecksum();
    }
}
