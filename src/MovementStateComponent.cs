using System;
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed class MovementStateComponent : PooledComponentBase<Sim, MovementStateComponent>
	{
		public MovementStateBase CurrentState;

		/// <summary>
		/// The mover's blueprint element: its speed and handling.
		/// </summary>
		public MoverAttributes Attributes;

		/// <summary>
		/// The mover's velocity in world units per second: the current state sets it and the
		/// movement delta processor records the velocity the mover actually had.
		/// </summary>
		public Vector3 Velocity;

		/// <summary>
		/// The mover's MoveDirection component, shared with the states that steer it.
		/// </summary>
		public MoveDirection MoveDirection;

		/// <summary>
		/// Where each state is taken from: singletons are shared, pooled states are reserved per
		/// transition and released when the mover leaves them.
		/// </summary>
		private static readonly Dictionary<Type, Func<MovementStateBase>> sStateSources = new Dictionary<Type, Func<MovementStateBase>>
		{
			{ typeof(IdleMovementState), () => IdleMovementState.Instance },
			{ typeof(MoveToPositionMovementState), () => MoveToPositionMovementState.Reserve() },
			{ typeof(GetInRangeToTargetMovementState), () => GetInRangeToTargetMovementState.Reserve() },
		};

		protected override void OnPoolObjectReleased()
		{
			CurrentState = null;
			Attributes = null;
			Velocity = Vector3.Zero;
			MoveDirection = null;
		}

		/// <summary>
		/// A new machine starts in the idle state.
		/// </summary>
		public static MovementStateComponent Reserve( MoverAttributes attributes, MoveDirection moveDirection )
		{
			MovementStateComponent movementSM = Reserve();
			movementSM.Attributes   = attributes;
			movementSM.MoveDirection = moveDirection;
			movementSM.CurrentState  = IdleMovementState.Instance;
			return movementSM;
		}

		public TMovementState GetMovementState<TMovementState>() where TMovementState : MovementStateBase
		{
			return ( TMovementState ) sStateSources[ typeof( TMovementState ) ]();
		}

		/// <summary>
		/// Exit always runs on the old state before Enter runs on the new one, and CurrentState
		/// changes only afterwards, so both hooks still see the old state as current. CurrentState
		/// must be set before any transition. A pooled old state goes back to its pool once left.
		/// </summary>
		private static void TransitionTo
			( Entity<Sim> mover, MovementStateComponent movementSM, MovementStateBase newMovementState, IEventBroadcaster eventBroadcaster )
		{
			MovementStateBase oldMovementState = movementSM.CurrentState;
			var payload = new MovementStatePayload( movementSM, eventBroadcaster );

			oldMovementState.Exit( mover, payload );
			newMovementState.Enter( mover, payload );

			movementSM.CurrentState = newMovementState;

			if( oldMovementState != newMovementState && oldMovementState is IReleasable pooledState )
				pooledState.Release();

			eventBroadcaster.BroadcastEvent( MovementStateTransitionEvent.GetEvent( mover ) );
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
				// Whether the mover was in its former range says nothing of the new one.
				existingMoveWithinRangeData.InRange  = false;

				rangeData = existingMoveWithinRangeData;
			}
			else
			{
				rangeData = RangeData.Reserve();
				RangeData.Set( rangeData, minRange, maxRange, target );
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
			VelocityComponent velocity = mover.Get<VelocityComponent>();
			if( velocity != null )
				velocity.Velocity3 = Vector3.Zero;

			MovementStateComponent movementSM = GetMovementStateMachine( mover );
			MovementStateBase newMovementState = movementSM.GetMovementState<IdleMovementState>();

			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		public static void SetToMoveTo
			( Entity<Sim> mover, MoveToPositionParameters moveParameters, IEventBroadcaster eventBroadcaster )
		{
			SetToMoveTo( mover, moveParameters, null, eventBroadcaster );
		}

		/// <summary>
		/// The callback hears how the move ended once the mover leaves the move state.
		/// </summary>
		public static void SetToMoveTo
			( Entity<Sim> mover, MoveToPositionParameters moveParameters, Action<Entity<Sim>, GoalResult> onExitingCallback, IEventBroadcaster eventBroadcaster )
		{
			MovementStateComponent movementSM  = GetMovementStateMachine( mover );
			MoveToPositionMovementState newMovementState = movementSM.GetMovementState<MoveToPositionMovementState>();

			newMovementState.Setup( moveParameters, onExitingCallback );

			// Listeners learn that the mover started moving from the transition's
			// MovementStateTransitionEvent, posted after the state's Enter.
			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		/// <summary>
		/// Reaching a target is getting in range of it with no range, so the target's position is
		/// the point to reach.
		/// </summary>
		public static void SetToReach( Entity<Sim> mover, Target<Sim> target, IEventBroadcaster eventBroadcaster )
		{
			SetOrCreateRangeDataForEntity( mover, Real.Zero, Real.Zero, target );

			MovementStateComponent movementSM  = GetMovementStateMachine( mover );
			GetInRangeToTargetMovementState newMovementState = movementSM.GetMovementState<GetInRangeToTargetMovementState>();

			newMovementState.Setup( target );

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
			// Does nothing unless the mover has a valid current range target. The target's
			// contact diameter is used as both the minimum and the maximum range; entities of
			// this version carry no size, so contact is at the target's position.
			if( mover.TryGet( out RangeData targetable ) is false
			 || targetable.Target.TargetIsValid is false ) 
				return;

			Target<Sim> target        = targetable.Target;
			Real        targetDiameter = Real.Zero;

			var moveWithinRange = SetOrCreateRangeDataForEntity( mover, targetDiameter, targetDiameter, target );

			SetToMoveWithinRangeWithProvidedRangeData( mover, target, eventBroadcaster );
		}

		private static void SetToMoveWithinRangeWithProvidedRangeData
			( Entity<Sim> mover, Target<Sim> target, IEventBroadcaster eventBroadcaster )
		{
			MovementStateComponent movementSM  = GetMovementStateMachine( mover );

			// The range target is overwritten only when it is invalid or differs from the target.
			if( mover.TryGet( out RangeData targetable ) 
			 && ( targetable.Target.TargetIsValid is false || target.Equals( targetable.Target ) is false ) ) 
			{
				targetable.Target = target;
			}

			GetInRangeToTargetMovementState newMovementState = movementSM.GetMovementState<GetInRangeToTargetMovementState>();

			newMovementState.Setup( target );

			TransitionTo( mover, movementSM, newMovementState, eventBroadcaster );
		}

		#endregion Transition Methods

		public int GetChecksum()
		{
			return unchecked( ( CurrentState != null ? CurrentState.GetChecksum() : 0 ) * 31 + Velocity.GetChecksum() );
		}
	}
}
