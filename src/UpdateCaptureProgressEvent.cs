/*
 * Pooled event reporting a capturable's progress value. The capture states set it from elapsed
 * time over the state's duration, and send 0 whenever a timed state is left. Release resets both
 * fields so that a reused instance starts empty.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	public sealed class UpdateCaptureProgressEvent : ExternalEvent< UpdateCaptureProgressEvent >
	{
		public Entity< Sim > CapturableEntity { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public Real Progress { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		static UpdateCaptureProgressEvent()
		{
			InitializeEventPool( 10 );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override UpdateCaptureProgressEvent Clone()
		{
			// A clone is a fresh pooled event with the same entity and progress.
			return GetEvent( CapturableEntity, Progress );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static UpdateCaptureProgressEvent GetEvent( Entity< Sim > capturableEntity, Real progress )
		{
			return Pool.Extract(
				event__ =>
				{
					event__.CapturableEntity = capturableEntity;
					event__.Progress = progress;
				} );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnEventReleased()
		{
			CapturableEntity = Entity< Sim >.sNull;
			Progress = 0;
		}
	}
}
