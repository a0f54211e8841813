using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class SnapshotAddedEvent : ExternalEvent<SnapshotAddedEvent>
	{
		static SnapshotAddedEvent()
		{
			// Returns released events to their pool after clearing them. Clone takes a fresh
			// pooled instance rather than sharing this one.
			Release = (ev) =>
			{
				ev.OnEventReleased();
				Pool.Return(ev);
			};
		}

		public Entity<Sim> Commander { get; private set; }
		public Snapshot Snapshot { get; private set; }

		public static SnapshotAddedEvent GetEvent(Entity<Sim> commander, Snapshot snapshot)
		{
			var ev = SnapshotAddedEvent.Pool.Acquire();
			ev.Commander = commander;
			ev.Snapshot = snapshot;
			return ev;
		}

		protected override void OnEventReleased()
		{
			Clear();
		}

		public override SnapshotAddedEvent Clone()
		{
			return GetEvent(Commander, Snapshot);
		}
	}
}
