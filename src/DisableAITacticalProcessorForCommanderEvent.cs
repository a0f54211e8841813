/*
 * Pooled synchronous event carrying one commander entity. GetEvent sets the entity and release
 * resets it to None, so a reused instance holds no stale commander.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public class DisableAITacticalProcessorForCommanderEvent : SynchronousEvent<DisableAITacticalProcessorForCommanderEvent>
	{
		public Entity<Sim> Commander { get; private set; }

		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public DisableAITacticalProcessorForCommanderEvent()
		{ }

		public static DisableAITacticalProcessorForCommanderEvent GetEvent(Entity<Sim> commander)
		{
			var evt = Reserve();
			evt.Commander = commander;
			return evt;
		}

		protected override void OnEventReleased()
		{
			Commander = Entity<Sim>.None;
		}
	}
}
