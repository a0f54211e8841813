/*
 * Holds one commander's snapshots in a pooled component whose list is cleared on release for
 * reuse. Snapshots are appended as they come and removed either by ID or by entity.
 */
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
	/// <summary>
	/// Contains all the Snapshots visible to a commander.
	/// Snapshots are semi-persistent entities that only live while they are visible.
	/// </summary>
	public sealed class SnapshotCollectionComponent : PooledComponentBase<Sim, SnapshotCollectionComponent>
	{
		private const int kSnapshotsCapacity = 2400;

		public readonly Collection<Snapshot> Snapshots = new Collection<Snapshot>(kSnapshotsCapacity);

		public void AddSnapshot(Snapshot snapshot)
		{
			Snapshots.Add(snapshot);
		}

		public bool RemoveSnapshot(uint snapshotId)
		{
			foreach (var snapshot in Snapshots)
			{
				if (snapshot.ID == snapshotId)
				{
					// Returns at the first match, so only one snapshot with that ID is removed,
					// and the list is not changed while it is still being enumerated.
					return Snapshots.Remove(snapshot);
				}
			}

			return false;
		}

		public bool RemoveSnapshotsOfEntity(Entity<Sim> entity)
		{
			var removed = false;
			// Matches are gathered first and removed in a second pass, so the list is never
			// changed during enumeration.
			var snapshotsToRemove = new Collection<Snapshot>(32);
			foreach (var snapshot in Snapshots)
			{
				if (snapshot.Entity.Equals(entity))
				{
					snapshotsToRemove.Add(snapshot);
				}
			}

			foreach (var snapshot in snapshotsToRemove)
			{
				if (Snapshots.Remove(snapshot))
				{
					removed = true;
				}
			}

			return removed;
		}

		protected override void OnPoolObjectReleased()
		{
			Snapshots.Clear();
		}
	}
}
