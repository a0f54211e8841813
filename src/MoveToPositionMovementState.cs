namespace Carbon.Simulation
{
    using System;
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            return unchecked((this.MoveToPosition3D.GetChecksum() * 31 + (int)this.ArrivalType) * 31 + (this.StopOnOverlap ? 1 : 0));
        }
    }

    /// <summary>
    /// Movement state that moves a unit toward a fixed point along its path. It finishes with
    /// Success on arrival and with Failure as soon as the mover is no longer headed there.
    /// </summary>
    public sealed class MoveToPositionMovementState : PooledMovementStateBase<MoveToPositionMovementState>
    {
        private MoveToPositionParameters mMoveParameters;
        private Action<Entity<Sim>, GoalResult> mOnExitingCallback;
        private GoalResult mResult;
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

        /// <summary>
        /// The callback hears how the move ended when the mover leaves this state: Complete on
        /// arrival, Interrupted otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(MoveToPositionParameters moveParameters, Action<Entity<Sim>, GoalResult> onExitingCallback)
        {
            this.mMoveParameters = moveParameters;
            this.mOnExitingCallback = onExitingCallback;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            this.mMoveParameters = default;
            this.mOnExitingCallback = null;
            this.mResult = GoalResult.None;
        }

        /// <summary>
        /// The mover gets a destination and a path to be built towards it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public sealed override void Enter(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            this.mResult = GoalResult.None;

            var moveDestination = MoverHelper.GetOrAttachMoveDestinationComponent(moverEntity);
            moveDestination.TerminalPosition3 = this.mMoveParameters.MoveToPosition3D;
            moveDestination.InterimPosition3 = this.mMoveParameters.MoveToPosition3D;
            moveDestination.TreatInterimAsDirection = false;

            var pathComponent = moverEntity.GetComponent<PathComponent>() ?? moverEntity.AddComponent(PathComponent.Reserve());
            pathComponent.ForcePathToWaypointValidation = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Exit(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            // On exit the destination goes and the path is emptied, so the previous path order does
            // not carry on after this state ends.
            MoverHelper.RemoveMoveDestinationComponent(moverEntity);
            var pathComponent = moverEntity.GetComponent<PathComponent>();
            if (pathComponent != null)
            {
                pathComponent.ReversedPath.Clear();
                pathComponent.ForcePathToWaypointValidation = false;
            }

            var onExitingCallback = this.mOnExitingCallback;
            this.mOnExitingCallback = null;
            onExitingCallback?.Invoke(moverEntity, this.mResult == GoalResult.Complete ? GoalResult.Complete : GoalResult.Interrupted);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TickState(Entity<Sim> moverEntity, MovementStatePayload payload)
        {
            var moveParameters = this.MoveParameters;

            // Calculate if we arrived at destination
            var moverPosition = PositionComponent.GetPosition3(moverEntity);
            var arrivalPosition = moverPosition;
            if (moveParameters.ArrivalType == Dimensions.TwoDimensional)
            {
                // For 2D arrival the mover's height does not count, so it is taken at the
                // destination's height.
                arrivalPosition = new Vector3(moverPosition.XZ, moveParameters.MoveToPosition3D.Y);
            }

            if (MoverHelper.ArrivedToDestination(moverEntity, arrivalPosition, moveParameters.MoveToPosition3D, moveParameters.StopOnOverlap))
            {
                this.mResult = GoalResult.Complete;
                payload.EventBroadcaster.BroadcastEvent(MovementFinishedEvent<Sim>.GetEvent(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.Success));
                return;
            }

            var movementComponent = moverEntity.GetComponent<PathComponent>();
            // The mover is headed towards the point while it has a path there. Without one the
            // movement ends instead of re-pathing.
            if (movementComponent != null && movementComponent.ReversedPath.Count > 0)
            {
                // The mover walks its path at its maximum speed for the tick's remaining time.
                var distance = payload.MovementSM.Attributes.MaximumSpeed * payload.RemainingTime;
                var reached = MoverHelper.StepAlongPath(movementComponent, moverPosition.XZ, distance);

                MovementDelta.AccumulateMovementDelta(moverEntity, reached - moverPosition.XZ);
            }
            else
            {
                this.mResult = GoalResult.Interrupted;
                payload.EventBroadcaster.BroadcastEvent(MovementFinishedEvent<Sim>.GetEvent(moverEntity, this, MovementFinishedEvent<Sim>.FinishType.Failure));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetChecksum() => this.MoveParameters.GetChecksum();
    }
}
