/*
 * Pooled synchronous event that reports a targeting entity together with the target candidates
 * newly set for it. Instances come from GetEvent, which reserves one from the pool and fills both
 * properties.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using System;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public sealed class TargetCandidatesSetEvent : SynchronousEvent<TargetCandidatesSetEvent> {
		public Entity<Sim> TargetingEntity { get; private set; }
		public TargetCandidates NewTargetCandidates { get; private set; }

		/// <summary>Parameterless constructor required for pooling; not intended for use from code.</summary>
		[Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public TargetCandidatesSetEvent () {}
		
		/// <summary>
		/// Both values are stored as given; nothing is checked or copied beyond the assignment.
		/// </summary>
		public static TargetCandidatesSetEvent GetEvent (Entity<Sim> targetingEntity, TargetCandidates newTargetCandidates) {
			TargetCandidatesSetEvent reservedEvent = SynchronousEvent<TargetCandidatesSetEvent>.Reserve();
			reservedEvent.TargetingEntity = targetingEntity;
			reservedEvent.NewTargetCandidates = newTargetCandidates;
			return reservedEvent;
		}

		/// <summary>
		/// Release resets only the targeting entity to None.
		/// </summary>
		protected override void OnEventReleased () {
			TargetingEntity = Entity<Sim>.None;
		}
	}
}
