using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	public sealed class MovementStateComponent : PooledComponentBase<Sim, MovementStateComponent>
	{
		public MovementStateBase CurrentState;

		protected override void OnPoolObjectReleased()
		{
			CurrentState = null;
		}

		/// <summary>
		/// Exit always runs on the old state before Enter runs on the new one, and CurrentState
		/// changes only afterwards, so both hooks still see the old state as current. CurrentState
		/// must be set before any transition.
		/// </summary>
		private static void TransitionTo
			( Entity<Sim> mover, MovementStateComponent movementSM, MovementStateBase newMovementState, IEventBroadcaster eventBroadcaster )
		{
			MovementStateBase oldMovementState = movementSM.CurrentState;

			oldMovementState.ProcessExitingState( mover, eventBroadcaster );
			newMovementState.ProcessEnteringState( mover, eventBroadcaster );

			movementSM.CurrentState = newMovementState;
		}

		private static MovementStateComponent GetMovementStateMachine( Entity<Sim> mover )
		{
			return mover.Get<MovementStateComponent>();
		}
		
		/// <summary>
		/// Reuses the mover's RangeData when it already has one, and otherwise reserves one and
		/// attaches it, so a mover never carries two.
		/// </summary>
		private static RangeData SetOrCreateRangeDataForEntity
			( Entity<Sim> mover, Real minRange, Real maxRange, Target<Sim> target )
		{
			RangeData rangeData;
			if( mover.TryGet( out RangeData existingMoveWithinRangeData ) )
			{
				existingMoveWithinRangeData.MinRange = minRange;
				existingMoveWithinRangeData.MaxRange = maxRange;
				existingMoveWithinRangeData.Target   = target;

				rangeData = existingMoveWithinRangeData;
			}
			else
			{
				rangeData = RangeData.Reserve( minRange, maxRange, target );
				mover.Add( rangeData );
			}

			return rangeData;
		}

		#region Transition Methods

		public static void SetToIdle( Entity<Sim> mover, IEventBroadcaster eventBroadcaster )
		{
			MovementStateComponent movementSM = GetMovementStateMachine( mover );
			MovementStateBase newMovementState = movementSM.GetMovementState<IdleMovementState>();

			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		public static void SetToIdleWithZeroVelocity( Entity<Sim> mover, IEventBroadcaster eventBroadcaster )
		{
			VelocityData velocity = mover.Get<VelocityData>();
			velocity.Dynamic = Physics.Vector.Zero;

			MovementStateComponent movementSM = GetMovementStateMachine( mover );
			MovementStateBase newMovementState = movementSM.GetMovementState<IdleMovementState>();
				( ( IdleMovementState ) newMovementState ).IsCarryingOver = true;

			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		public static void SetToMoveTo
			( Entity<Sim> mover, MoveToPositionParameters moveParameters, IEventBroadcaster eventBroadcaster )
		{
			// A null parameter set leaves the current state unchanged.
			if( moveParameters is null ) 
				return;

			// Moving always breaks cloak first.
			if( mover.IsCloaked ) 
				Uncloaking.SetToUncloak( mover, eventBroadcaster );

			moveParameters.PreviousState = mover.Get<MovementStateComponent>().CurrentState;
			// The previous target is remembered only when the mover was already moving to a
			// position. It prefers the A* target when that target is not null.
			if( moveParameters.PreviousState is MoveToPositionMovementState previousMoveMovementState )
				moveParameters.PreviousTarget = previousMoveMovementState.MoveTo_Parameters.MoveTargetOnAstar.IsNull()
					? previousMoveMovementState.MoveTo_Parameters.MoveTargetPosition
					: previousMoveMovementState.MoveTo_Parameters.MoveTargetOnAstar;
			else moveParameters.PreviousTarget = default;

			MovementStateComponent movementSM  = GetMovementStateMachine( mover );
			MoveToPositionMovementState newMovementState = movementSM.GetMovementState<MoveToPositionMovementState>();

			newMovementState.MoveTo_Parameters = moveParameters;

			// StartedMoving is broadcast before the transition, so listeners see it ahead of the
			// state's Enter.
			eventBroadcaster
				.BroadcastExternal( StartedMovingEvent<Sim>.GetEvent( mover, mover.Position.Value, mover.Facing ) );

			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		public static void SetToReach( Entity<Sim> mover, Target<Sim> target, IEventBroadcaster eventBroadcaster )
		{
			MovementStateComponent movementSM  = GetMovementStateMachine( mover );
			ReachMovementState newMovementState = movementSM.GetMovementState<ReachMovementState>();

			newMovementState.ReachTarget         = target;
			// The setup step is assigned to a static, so it is shared by every mover.
			ReachMovementState.SetCurrentState = newMovementState.Setup;

			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		public static void SetToMoveWithinRange
			( Entity<Sim> mover, Target<Sim> target, Real minRange, Real maxRange, IEventBroadcaster eventBroadcaster )
		{
			var moveWithinRange = SetOrCreateRangeDataForEntity( mover, minRange, maxRange, target );

			SetToMoveWithinRangeWithProvidedRangeData( mover, target, eventBroadcaster );
		}

		public static void SetToMoveToContactCurrentTarget( Entity<Sim> mover, IEventBroadcaster eventBroadcaster ) 
		{
			// Does nothing unless the mover has a valid acquired target. The target's contact
			// diameter is used as both the minimum and the maximum range.
			if( mover.TryGet( out TargetableData targetable ) is false
			 || targetable.AcquiredTarget.IsNull() || targetable.AcquiredTarget.IsValidTarget( mover ) is false ) 
				return;

			Target<Sim> target        = targetable.AcquiredTarget;
			Real        targetDiameter = target.RetrieveContactDiameter();

			var moveWithinRange = SetOrCreateRangeDataForEntity( mover, targetDiameter, targetDiameter, target );

			SetToMoveWithinRangeWithProvidedRangeData( mover, target, eventBroadcaster );
		}

		private static void SetToMoveWithinRangeWithProvidedRangeData
			( Entity<Sim> mover, Target<Sim> target, IEventBroadcaster eventBroadcaster )
		{
			MovementStateComponent movementSM  = GetMovementStateMachine( mover );

			// Movers without TargetableData still move. The acquired target is overwritten only
			// when it is null or differs from the target.
			if( mover.TryGet( out TargetableData targetable ) 
			 && ( targetable.AcquiredTarget.IsNull() || target.Equals( targetable.AcquiredTarget ) is false ) ) 
			{
				targetable.AcquiredTarget = target;
			}

			MoveWithinRangeMovementState newMovementState = movementSM.GetMovementState<MoveWithinRangeMovementState>();

			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		#endregion Transition Methods

	}
}
