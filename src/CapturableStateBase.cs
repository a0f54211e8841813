/*
 * Defines the shared behaviour objects for each state of the capture state machine, and the
 * payload passed to them. The processor calls Exit on the old state, sets the new index, then
 * calls Enter on the new one. Between transitions it calls TickState, which adds the time slice to
 * ElapsedTimeInState before the concrete OnTickState turns it into Progress and returns the time
 * left over past the state's duration. The concrete states hold no fields, so all per-entity data
 * lives in the component reached through the payload.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
	/// <summary>
	/// Bundles the component with the event target; the processor passes its entity process as the
	/// broadcaster.
	/// </summary>
	public struct CapturableStatePayload
	{
		public readonly CapturableComponent CapturableSM;
		public readonly IEventBroadcaster EventBroadcaster;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CapturableStatePayload( CapturableComponent capturableSM, IEventBroadcaster eventBroadcaster )
		{
			CapturableSM = capturableSM;
			EventBroadcaster = eventBroadcaster;
		}
	}

	/// <summary>
	/// The public Enter, Exit and TickState wrap the protected hooks, so callers go through the
	/// base class and every tick updates elapsed time first.
	/// </summary>
	public abstract class CapturableStateBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Enter( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			OnEnter( capturableEntity, payload );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Exit( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			OnExit( capturableEntity, payload );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Real TickState( Entity< Sim > capturableEntity, Real deltaTime, CapturableStatePayload payload )
		{
			CapturableComponent capturableComponent = payload.CapturableSM;
			// Elapsed time grows before OnTickState runs, so the hook always sees the slice
			// already added. This happens in every state, including Idle and Contested.
			capturableComponent.ElapsedTimeInState += deltaTime;

			Real remainingTime = OnTickState( capturableEntity, payload );

			return remainingTime;
		}

		protected abstract void OnEnter( Entity< Sim > capturableEntity, CapturableStatePayload payload );

		protected abstract void OnExit( Entity< Sim > capturableEntity, CapturableStatePayload payload );

		protected abstract Real OnTickState( Entity< Sim > capturableEntity, CapturableStatePayload payload );
	}

	public sealed class CapturableStateCapturing : SingletonCapturableStateBase< CapturableStateCapturing >
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEnter( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent component = payload.CapturableSM;
			// Capturing starts timing from zero on every entry.
			component.ElapsedTimeInState = 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnExit( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent component = payload.CapturableSM;
			// Leaving Capturing for any reason drops the displayed progress to 0.
			component.Progress = 0;
			UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, 0 );
			payload.EventBroadcaster.Broadcast( DomainID.Network, ev );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override Real OnTickState( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent capturableComponent = payload.CapturableSM;
			Real captureTime = capturableComponent.CaptureTime;
			Real elapsedTime = capturableComponent.ElapsedTimeInState;

			// Progress is elapsed/captureTime, capped at 1; for example, CaptureTime 4 and elapsed
			// 1 give 0.25. CaptureTime must not be zero, which the initializer's fallback to 1
			// ensures for blueprint data.
			Real progress = (elapsedTime < captureTime ? elapsedTime / captureTime : 1);
			capturableComponent.Progress = progress;

			UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, progress );
			payload.EventBroadcaster.Broadcast( DomainID.Network, ev );

			// Returns the time beyond CaptureTime: elapsed 4.1 with CaptureTime 4 gives 0.1 for
			// the processor to spend after its next decision, and 0 while still short.
			return Real.Max( 0, capturableComponent.ElapsedTimeInState - captureTime );
		}
	}

	public sealed class CapturableStateContested : SingletonCapturableStateBase< CapturableStateContested >
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEnter( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnExit( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override Real OnTickState( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			// Returning 0 ends the processor's loop for this tick, so a contested point does no
			// timed work, though its elapsed time still grows through TickState.
			return 0;
		}
	}

	public sealed class CapturableStateDecaying : SingletonCapturableStateBase< CapturableStateDecaying >
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEnter( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			// Decaying restarts its timer on entry, and DetermineNextCapturableState compares this
			// elapsed time with DecayTime.
			CapturableComponent component = payload.CapturableSM;
			component.ElapsedTimeInState = 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnExit( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent component = payload.CapturableSM;
			component.Progress = 0;
			UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, 0 );
			payload.EventBroadcaster.Broadcast( DomainID.Network, ev );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override Real OnTickState( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent capturableComponent = payload.CapturableSM;
			AssertThatCapturableIsNotCaptured( capturableEntity, capturableComponent );

			Real decayTime = capturableComponent.DecayTime;
			Real elapsedTime = capturableComponent.ElapsedTimeInState;

			// Unlike in Capturing, progress falls to 0 rather than 1 once elapsed reaches
			// DecayTime; DecayTime 2 and elapsed 0.5 give 0.25.
			Real progress = (elapsedTime < decayTime ? elapsedTime / decayTime : 0);
			capturableComponent.Progress = progress;

			UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, progress );
			payload.EventBroadcaster.Broadcast( DomainID.Network, ev );

			// The overflow past DecayTime is handed back, so the processor can move on to
			// Reversing or Idle within the same tick.
			return Real.Max( 0, capturableComponent.ElapsedTimeInState - decayTime );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional( "DEBUG" )]
		private void AssertThatCapturableIsNotCaptured( Entity< Sim > capturableEntity, CapturableComponent capturableComponent )
		{
		}
	}

	public sealed class CapturableStateIdle : SingletonCapturableStateBase< CapturableStateIdle >
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEnter( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent component = payload.CapturableSM;
			// Entering Idle resets and broadcasts progress 0, whatever state it came from.
			component.Progress = 0;
			UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, 0 );
			payload.EventBroadcaster.Broadcast( DomainID.Network, ev );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnExit( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override Real OnTickState( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			// Idle does no timed work, so the tick loop ends here.
			return 0;
		}
	}

	public sealed class CapturableStateReversing : SingletonCapturableStateBase< CapturableStateReversing >
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEnter( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent component = payload.CapturableSM;
			component.ElapsedTimeInState = 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnExit( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent component = payload.CapturableSM;
			component.Progress = 0;
			UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, 0 );
			payload.EventBroadcaster.Broadcast( DomainID.Network, ev );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override Real OnTickState( Entity< Sim > capturableEntity, CapturableStatePayload payload )
		{
			CapturableComponent capturableComponent = payload.CapturableSM;

			Real captureReversalTime = capturableComponent.CaptureReversalTime;
			Real elapsedTime = capturableComponent.ElapsedTimeInState;

			// Works the same way as Capturing, measured against CaptureReversalTime: a time of 3
			// with 1.5 elapsed gives 0.5, capped at 1.
			Real progress = (elapsedTime < captureReversalTime ? elapsedTime / captureReversalTime : 1);
			capturableComponent.Progress = progress;

			UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, progress );
			payload.EventBroadcaster.Broadcast( DomainID.Network, ev );

			return Real.Max( 0, capturableComponent.ElapsedTimeInState - captureReversalTime );
		}
	}
}
