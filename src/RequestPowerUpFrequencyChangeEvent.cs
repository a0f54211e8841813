/*
 * Pooled synchronous event that carries a power-up frequency change request. GetEvent reserves an
 * instance and copies in the request, and release zeroes every value.
 */
using System;
using Carbon.Core;
using Carbon.Core.Events;

namespace Carbon.Simulation {
	public sealed class RequestPowerUpFrequencyChangeEvent : SynchronousEvent<RequestPowerUpFrequencyChangeEvent> {
		public PowerUpFrequencyChangeRequest Request;

		/// <summary>Parameterless constructor required for pooling; not intended for use from code.</summary>
		[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public RequestPowerUpFrequencyChangeEvent () {}

		public static RequestPowerUpFrequencyChangeEvent GetEvent (PowerUpFrequencyChangeRequest request) {
			RequestPowerUpFrequencyChangeEvent reservedEvent = SynchronousEvent<RequestPowerUpFrequencyChangeEvent>.Reserve();
			reservedEvent.Request = request;
			return reservedEvent;
		}

		/// <summary>
		/// All three request fields go back to zero, so a reused event starts with no timing and no
		/// activations.
		/// </summary>
		protected override void OnEventReleased () {
			Request.TimeUntilCountdown = Core.Numerics.Q64.Real.Zero;
			Request.CountdownTime = Core.Numerics.Q64.Real.Zero;
			Request.SimultaneousActivationCount = 0;
		}
	}
}
