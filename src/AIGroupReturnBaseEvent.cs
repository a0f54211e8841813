using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// This event tells the behaviour datasource that this entity should return to base via the AIGroupManager.
	/// </summary>
	public sealed class AIGroupReturnBaseEvent : SynchronousEvent<AIGroupReturnBaseEvent>
	{
		public Entity<Sim> Entity { get; private set; }

		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public AIGroupReturnBaseEvent()
		{ }

		public static AIGroupReturnBaseEvent GetEvent(Entity<Sim> entity)
		{
			var evt = Reserve();
			evt.Entity = entity;
			return evt;
		}

		protected override void OnEventReleased()
		{
			Entity = Entity<Sim>.None;
		}
	}
}
