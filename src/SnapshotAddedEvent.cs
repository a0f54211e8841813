/*
 * A pooled event saying that a snapshot was added to a commander's collection; GetEvent fills an
 * acquired instance and release clears it.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class SnapshotAddedEvent : ExternalEvent<SnapshotAddedEvent>
	{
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
			// The pooled event keeps nothing of its last use.
			Commander = Entity<Sim>.None;
			Snapshot = default;
		}

		/// <summary>
		/// Clone acquires a fresh pooled instance holding the same commander and snapshot.
		/// </summary>
		public override SnapshotAddedEvent Clone()
		{
			return GetEvent(Commander, Snapshot);
		}
	}
}
