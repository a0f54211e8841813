/*
 * Keeps each commander's snapshots in step with spotting. Commanders are recorded and given a
 * collection component when created. Each spot-state event on a memorable entity adds a new
 * snapshot for a commander whose state became non-Hidden, and removes that commander's snapshots
 * of the entity when it became Hidden; an added or removed event is queued for each change. Each
 * frame runs the sight checker, then writes per commander the ID generator's counter and every
 * snapshot ID to the consistency record. The event system and sight checker must be bound before
 * OnInitialize and DoProcess.
 */
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Enumerations;
using Carbon.Core;
using Carbon.Core.Services;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Threading;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Creates and removes Snapshot entities and manages commander SnapshotCollections
	/// </summary>
	public sealed class SnapshotCollectionProcessor : SimProcessorBase, IUse<IEventSystem>, IUse<SightChecker>
	{
		private const int kExpectedCommanders = 8;

		private readonly System.Action<Entity<Sim>, IConsistencyRecord> mVerifySnapshotsDelegate;
		private static readonly Name sVerifySnapshots = new Name("Verify Snapshots");

		/// <summary>
		/// Commanders kept in creation order; the per-frame verification walks them in this order.
		/// </summary>
		private readonly Collection<Entity<Sim>> mCommanders = new Collection<Entity<Sim>>(kExpectedCommanders);
		/// <summary>
		/// One generator serves every commander, so all snapshot IDs come from a single sequence.
		/// </summary>
		private readonly IDGenerator mSnapshotIDGenerator = new IDGenerator();
		private IEventSystem mEventSystem;
		private SightChecker mSightChecker;

		public SnapshotCollectionProcessor()
			: base(SimProfilerCategory.FogOfWar, "Snapshot Collection Processor")
		{
		}

		public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			mEventSystem.AddListener<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
			mEventSystem.AddListener<SpotStateEvent>(OnSpotStateEvent);
		}

		public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			mEventSystem.RemoveListener<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
			mEventSystem.RemoveListener<SpotStateEvent>(OnSpotStateEvent);
		}

		protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
		{
			// The sight checker's calculation runs before the snapshot records are written.
			mSightChecker.Calculate();
			foreach (var commander in mCommanders)
			{
				VerifySnapshots(commander, consistencyRecord);
			}
		}

		private void VerifySnapshots(Entity<Sim> commander, IConsistencyRecord consistencyRecord)
		{
			var snapshotCollection = commander.GetComponent<SnapshotCollectionComponent>();
			// Each commander gets its own section holding the generator's current value and then
			// each snapshot ID in list order: a counter of 5 with snapshots 3 and 4 records 5, 3,
			// 4.
			consistencyRecord.BeginSection(sVerifySnapshots);
			{
				consistencyRecord.AddElement(sVerifySnapshots, (int)mSnapshotIDGenerator.CurrentValue);
				foreach (var snapshot in snapshotCollection.Snapshots)
				{
					consistencyRecord.AddElement(sVerifySnapshots, (int)snapshot.ID);
				}
			}
			consistencyRecord.EndSection(sVerifySnapshots);
		}

		private void OnCommanderCreatedEvent(CommanderCreatedEvent<Sim> ev)
		{
			mCommanders.Add(ev.CreatedEntityCommander);
			// GetOrAdd keeps an existing collection component instead of adding a second.
			AddSnapshotCollectionComponent(ev.CreatedEntityCommander);
		}

		private void OnSpotStateEvent(SpotStateEvent ev)
		{
			// Targets that are not memorable never produce or lose snapshots.
			var fowComponent = ev.Entity.GetComponent<FogOfWarComponent>();
			if (fowComponent == null || !fowComponent.Attributes.Memorable)
			{
				return;
			}

			// Each commander whose spot state of the target changed gains or loses its snapshots.
			foreach (var spot in ev.CommanderSpotMap)
			{
				var spottingCommander = spot.Key;
				// A commander whose state equals its previous one is skipped; one missing from the
				// previous map counts as changed, so the first spotting adds a snapshot.
				if (ev.PreviousCommanderSpotMap.TryGetValue(spottingCommander, out var previousSpotState) && previousSpotState == spot.Value)
				{
					continue;
				}

				// Any non-Hidden state adds a new snapshot, so a change between two non-Hidden
				// states adds another snapshot of the same entity.
				if (spot.Value != SpotState.Hidden)
				{
					AddSnapshotAndPostEvent(spottingCommander, spottingCommander.GetComponent<SnapshotCollectionComponent>(), CreateSnapshot(ev.Entity));
				}
				else
				{
					RemoveSnapshotsAtPositionAndPostEvents(spottingCommander, spottingCommander.GetComponent<SnapshotCollectionComponent>(), ev.Entity);
				}
			}
		}

		private static void AddSnapshotCollectionComponent(Entity<Sim> commander)
		{
			commander.GetOrAdd<SnapshotCollectionComponent>();
		}

		private Snapshot CreateSnapshot(Entity<Sim> entity)
		{
			// An ID is drawn on every call, so each created snapshot has a fresh ID.
			var id = mSnapshotIDGenerator.NextID();
			// Only X and Z are kept, so height is dropped from the snapshot position; the radius is
			// the blueprint's shape radius, or zero without one.
			var shapeAttributes = entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint?.FindElement<ShapeAttributes>();
			var circle = new Circle(entity.GetComponent<PositionComponent>().Position2, shapeAttributes != null ? shapeAttributes.Radius : Real.Zero);
			return new Snapshot(id, entity, circle);
		}

		private void AddSnapshotAndPostEvent(Entity<Sim> commander, SnapshotCollectionComponent snapshotCollection, Snapshot snapshot)
		{
			snapshotCollection.AddSnapshot(snapshot);
			// The collection is updated before the added event is queued.
			mEventSystem.SendQueuedPooledEvent(SnapshotAddedEvent.GetEvent(commander, snapshot));
		}

		private bool RemoveSnapshotAndPostEvent(Entity<Sim> commander, SnapshotCollectionComponent snapshotCollection, uint snapshotId)
		{
			// The removed event is queued only when a snapshot with that ID was present.
			if (snapshotCollection.RemoveSnapshot(snapshotId))
			{
				mEventSystem.SendQueuedPooledEvent(SnapshotRemovedEvent.GetEvent(commander, snapshotId));

				return true;
			}

			return false;
		}

		private void RemoveSnapshotFromCommandersAndPostEvents(Collection<Entity<Sim>> commanders, uint snapshotId)
		{
			// Removes one snapshot ID from each listed commander, posting an event only where it
			// was present.
			foreach (var commander in commanders)
			{
				RemoveSnapshotAndPostEvent(commander, commander.GetComponent<SnapshotCollectionComponent>(), snapshotId);
			}
		}

		private bool RemoveSnapshotsAtPositionAndPostEvents(Entity<Sim> commander, SnapshotCollectionComponent snapshotCollection, Entity<Sim> entity)
		{
			var removed = false;
			// Snapshots are matched by entity, not by position, and removed in a second pass so
			// the list is not changed while it is enumerated.
			var snapshotsToRemove = new Collection<Snapshot>(32);
			foreach (var snapshot in snapshotCollection.Snapshots)
			{
				if (snapshot.Entity.Equals(entity))
				{
					snapshotsToRemove.Add(snapshot);
				}
			}

			foreach (var snapshot in snapshotsToRemove)
			{
				if (RemoveSnapshotAndPostEvent(commander, snapshotCollection, snapshot.ID))
				{
					removed = true;
				}
			}

			return removed;
		}

		void IUse<IEventSystem>.Bind(IEventSystem service)
		{
			mEventSystem = service;
		}

		void IUse<IEventSystem>.Unbind(IEventSystem service)
		{
			mEventSystem = null;
		}

		void IUse<SightChecker>.Bind(SightChecker service)
		{
			mSightChecker = service;
		}

		void IUse<SightChecker>.Unbind(SightChecker service)
		{
			mSightChecker = null;
		}
	}
}
