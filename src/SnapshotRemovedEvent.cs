using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class SnapshotRemovedEvent : ExternalEvent<SnapshotRemovedEvent>
	{
		static SnapshotRemovedEvent()
		{
			// Returns released events to their pool after clearing them, the same as
			// SnapshotAddedEvent.
			Release = (ev) =>
			{
				ev.OnEventReleased();
				Pool.Return(ev);
			};
		}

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
			Clear();
		}

		public override SnapshotRemovedEvent Clone()
		{
			return GetEvent(Commander, SnapshotID);
		}
	}
}
