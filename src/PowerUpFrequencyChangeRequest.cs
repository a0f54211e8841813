/*
 * Value carried by a request to change power-up timing: the wait before the countdown, the
 * countdown's length and how many activations run at once.
 */
using System;
using Carbon.Core.Numerics.Q64;
using Carbon.Core;

namespace Carbon.Simulation {
	public struct PowerUpFrequencyChangeRequest {
		public Real TimeUntilCountdown;
		public Real CountdownTime;
		public Int32 SimultaneousActivationCount;
		
		public PowerUpFrequencyChangeRequest (Real timeUntilCountdown, Real countdownTime, Int32 simultaneousActivationCount) {
			TimeUntilCountdown = timeUntilCountdown;
			SimultaneousActivationCount = simultaneousActivationCount;
			CountdownTime = countdownTime;
		}
	}
}
