/*
 * A pooled event saying that a snapshot left a commander's collection; it carries only the
 * snapshot's ID, not the snapshot itself.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class SnapshotRemovedEvent : ExternalEvent<SnapshotRemovedEvent>
	{
		public Entity<Sim> Commander { get; private set; }
		public uint SnapshotID { get; private set; }

		public static SnapshotRemovedEvent GetEvent(Entity<Sim> commander, uint snapshotID)
		{
			var ev = SnapshotRemovedEvent.Pool.Acquire();
			ev.Commander = commander;
			ev.SnapshotID = snapshotID;
			return ev;
		}

		protected override void OnEventReleased()
		{
			// The pooled event keeps nothing of its last use.
			Commander = Entity<Sim>.None;
			SnapshotID = 0;
		}

		public override SnapshotRemovedEvent Clone()
		{
			// Clone acquires a fresh pooled instance with the same commander and ID.
			return GetEvent(Commander, SnapshotID);
		}
	}
}
