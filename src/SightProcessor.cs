/*
 * Keeps the sight checker's observers, which are entities with a SightComponent, in step with the
 * simulation and reports changes as events. Handlers remove observers at once on death, despawn
 * request, suspension and shutdown, and they queue commander ownership changes for later.
 * DoProcess links new active observers and transfers the queued ones. It then refreshes every
 * linked observer's sight rect and sends the moved ones to the spatial grid. The moves of a tick
 * go out in one ObserversUpdatedEvent at the end of DoProcess. SightChecker and IEventSystem must
 * be bound before OnInitialize, which registers the handlers on the event system.
 */
using System;
using System.Collections.Generic;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Network;

namespace Carbon.Simulation
{
    public sealed class SightProcessor : SimProcessorBase, IUse<SightChecker>, IUse<IEventSystem>
    {
        /// <summary>
        /// Bound once in the constructor and reused by the per-tick loops and the initialization
        /// handler.
        /// </summary>
        private readonly Action<Entity<Sim>> mRefreshSightRectDelegate;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mUpdateObserverInSpatialGridDelegate;

        private static readonly Name sSightComponentLabel = new Name("SightComponent");

        /// <summary>
        /// Labels the consistency record entries written for each ownership transfer.
        /// </summary>
        private static readonly Name sObserverUpdateScratchLabel = new Name("SightProcessor.ObserverUpdateScratchpad");

        /// <summary>
        /// Ownership changes queued by OnCommanderOwnershipChangedEvent. The next DoProcess drains
        /// the queue and clears it.
        /// </summary>
        private readonly Collection<ObserverUpdate> mObserverUpdateScratchpad =
            new Collection<ObserverUpdate>(sObserverUpdateScratchLabel);

        /// <summary>
        /// The observers whose sight rect moved this tick, reported together at its end.
        /// </summary>
        private readonly Collection<ObserverUpdate> mObserverMoves = new Collection<ObserverUpdate>();

        /// <summary>
        /// The entities whose despawn was requested since the last process: they give no sight,
        /// and are not linked again before they go at the end of the frame.
        /// </summary>
        private readonly HashSet<Entity<Sim>> mDespawning = new HashSet<Entity<Sim>>();

        /// <summary>
        /// Set through IUse binding; every handler and DoProcess dereference it.
        /// </summary>
        private SightChecker mSightChecker;

        /// <summary>
        /// Set through IUse binding; OnInitialize and OnShutdown add and remove the handlers on it.
        /// </summary>
        private IEventSystem mEventSystem;

        public SightProcessor()
            : base(SimProfilerCategory.Sight, "Sight Processor")
        {
            mRefreshSightRectDelegate = RefreshSightRect;
            mUpdateObserverInSpatialGridDelegate = UpdateObserverInSpatialGrid;
        }

        /// <summary>
        /// Dereferences mEventSystem, so the IEventSystem binding has to come first.
        /// </summary>
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventSystem.AddHandler<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
            mEventSystem.AddHandler<CommanderOwnershipChangedEvent<Sim>>(OnCommanderOwnershipChangedEvent);
            mEventSystem.AddHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            mEventSystem.AddHandler<EntityInitializationCompleteEvent<Sim>>(OnEntityInitializationCompleteEvent);
            mEventSystem.AddHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
            mEventSystem.AddHandler<EntitySuspensionStateChangedEvent<Sim>>(OnEntitySuspensionStateChanged);
            mEventSystem.AddHandler<TriggerEntityDespawnEvent>(OnTriggerEntityDespawnEvent);
        }

        /// <summary>
        /// Removes the seven handlers added in OnInitialize and drops all queued updates, moves and
        /// despawns.
        /// </summary>
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventSystem.RemoveHandler<CommanderCreatedEvent<Sim>>(OnCommanderCreatedEvent);
            mEventSystem.RemoveHandler<CommanderOwnershipChangedEvent<Sim>>(OnCommanderOwnershipChangedEvent);
            mEventSystem.RemoveHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            mEventSystem.RemoveHandler<EntityInitializationCompleteEvent<Sim>>(OnEntityInitializationCompleteEvent);
            mEventSystem.RemoveHandler<EntitySuspensionStateChangedEvent<Sim>>(OnEntitySuspensionStateChanged);
            mEventSystem.RemoveHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
            mEventSystem.RemoveHandler<TriggerEntityDespawnEvent>(OnTriggerEntityDespawnEvent);

            mObserverUpdateScratchpad.Clear();
            mObserverMoves.Clear();
            mDespawning.Clear();
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Observers not yet linked are added once, with the sight rect they have now, so they
            // are not linked again.
            var entities = entityProcess.EntitySystem.Query().HasAll<SightComponent>();
            foreach (var entity in entities)
            {
                // Already linked, dead or suspended entities, and entities awaiting despawn, are
                // skipped.
                if (mSightChecker.HasObserver(entity) || !IsActive(entity) || mDespawning.Contains(entity))
                    continue;

                // The rect is refreshed before GetObserver, which reads SightRect from the
                // component.
                mRefreshSightRectDelegate(entity);
                AddObserverAndPostEvent(GetObserver(entity));
            }

            if (!mObserverUpdateScratchpad.IsEmpty)
            {
                foreach (var observerUpdate in mObserverUpdateScratchpad)
                {
                    // The old commander is the one recorded when the change was queued; the new
                    // one is looked up now.
                    TransferObserverAndPostEvents(GetObserver(observerUpdate.Entity), observerUpdate.Commander, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(observerUpdate.Entity));
                    // Each transfer adds the entity's checksum to the record, when a record is
                    // given.
                    consistencyRecord?.AddElement(sObserverUpdateScratchLabel, observerUpdate.Entity.GetChecksum());
                }
                mObserverUpdateScratchpad.Clear();
            }

            // This second query also sees observers linked by the first loop. Their rect was just
            // refreshed, so it compares equal and they report no move.
            var entityView = entityProcess.EntitySystem.Query().HasAll<SightComponent>();
            foreach (var entity in entityView)
            {
                // Every observer's sight rect is rebuilt from where it stands now; a rect that
                // moved goes to the sight checker.
                if (!mSightChecker.HasObserver(entity))
                    continue;

                // The rect from the previous refresh, kept to detect a move.
                var previousSightRect = entity.GetComponent<SightComponent>().SightRect;
                mRefreshSightRectDelegate(entity);
                if (entity.GetComponent<SightComponent>().SightRect != previousSightRect)
                {
                    // The update carries the old rect, the new rect and the entity's current
                    // commander.
                    mObserverMoves.Add(new ObserverUpdate(entity, previousSightRect, entity.GetComponent<SightComponent>().SightRect, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity)));
                    mUpdateObserverInSpatialGridDelegate(entity, consistencyRecord);
                }
            }

            // Clearing mDespawning here limits it to requests made since the previous process.
            PostUpdateEventIfNeeded();
            mDespawning.Clear();
        }

        /// <summary>
        /// Called for moved observers from DoProcess and for newly initialized observers. Either
        /// way the rect must already be refreshed.
        /// </summary>
        private void UpdateObserverInSpatialGrid(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var sightComponent = entity.GetComponent<SightComponent>();
            // Inactive entities are taken out of the grid rather than moved.
            if (!IsActive(entity))
                mSightChecker.RemoveObserver(entity);
            else
            {
                var observerRect = sightComponent.SightRect;

                mSightChecker.UpdateObserverPosition(entity, observerRect);
            }
        }

        private void PostUpdateEventIfNeeded()
        {
            // The moves of the tick go out in one event, in the order the observers moved.
            if (!mObserverMoves.IsEmpty)
            {
                // The event gets its own collection, sized to the moves, because mObserverMoves is
                // cleared right after and refilled next tick.
                var updatedEntities = new Collection<ObserverUpdate>(mObserverMoves.Count);
                foreach (var observerUpdate in mObserverMoves)
                {
                    updatedEntities.Add(observerUpdate);
                }
                mObserverMoves.Clear();

                mEventSystem.Post(ObserversUpdatedEvent.GetEvent(updatedEntities));
            }
        }

        /// <summary>
        /// A commander sees through the observers it owns: its sight starts empty when it is
        /// created.
        /// </summary>
        private void OnCommanderCreatedEvent(CommanderCreatedEvent<Sim> ev)
            => mSightChecker.AddCommanderSight(ev.CreatedEntityCommander);

        /// <summary>
        /// Entities without a SightComponent are ignored. For the rest, the old commander is
        /// queued, with the current rect as both old and new rect since the entity did not move.
        /// The transfer happens in the next DoProcess.
        /// </summary>
        private void OnCommanderOwnershipChangedEvent(CommanderOwnershipChangedEvent<Sim> ev)
        {
            if (!ev.OwnedEntity.HasComponent<SightComponent>())
                return;

            var sightRect = ev.OwnedEntity.GetComponent<SightComponent>().SightRect;
            mObserverUpdateScratchpad.Add(new ObserverUpdate(ev.OwnedEntity, sightRect, sightRect, ev.OldCommander));
        }

        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only the change to Shutdown is handled.
            if (ev.NewStage != EntityLifetimeStage.Shutdown)
                return;

            var entity = ev.UpdatedEntity;

            if (!entity.HasComponent<SightComponent>())
                return;

            // The removal event goes out only for a linked observer. RemoveObserver is called
            // either way.
            if (mSightChecker.HasObserver(entity))
                RemoveObserverAndPostEvent(GetObserver(entity));

            mSightChecker.RemoveObserver(entity);
        }

        /// <summary>
        /// Only observers already linked are refreshed and then moved or removed in the grid. No
        /// consistency record is passed, since this runs outside DoProcess.
        /// </summary>
        private void OnEntityInitializationCompleteEvent(EntityInitializationCompleteEvent<Sim> ev)
        {
            if (!ev.Entity.HasComponent<SightComponent>() || !mSightChecker.HasObserver(ev.Entity))
                return;

            mRefreshSightRectDelegate(ev.Entity);
            UpdateObserverInSpatialGrid(ev.Entity, null);
        }

        private void OnEntitySuspensionStateChanged(EntitySuspensionStateChangedEvent<Sim> ev)
        {
            var entity = ev.SuspensionEntity;

            if (!entity.HasComponent<SightComponent>())
                return;

            if (ev.NewSuspensionState == SuspensionStateChange.Unsuspend)
            {
                // A woken observer is linked again by the next process, with the sight rect it
                // has then.
                return;
            }
            else if (mSightChecker.HasObserver(entity))
            {
                // A suspended observer gives no sight until it wakes.
                RemoveObserverAndPostEvent(GetObserver(entity));
            }
        }

        private void OnEntitiesKilledEvent(EntitiesKilledEvent ev)
        {
            // Killed entities are walked from the last key to the first, and only linked observers
            // are removed with an event.
            for (var i = ev.KilledEntities.Count - 1; i >= 0; i--)
            {
                var entity = ev.KilledEntities.GetKeyAtIndex(i);

                if (!mSightChecker.HasObserver(entity))
                    continue;

                var observer = GetObserver(entity);

                RemoveObserverAndPostEvent(observer);
            }
        }

        /// <summary>
        /// An entity on its way out (despawned at the end of the frame) gives no more sight.
        /// </summary>
        private void OnTriggerEntityDespawnEvent(TriggerEntityDespawnEvent ev)
        {
            var entity = ev.EntityToDespawn;
            // Recorded even when the entity is not an observer, so DoProcess will not link it
            // before it goes.
            mDespawning.Add(entity);

            if (!mSightChecker.HasObserver(entity))
                return;

            RemoveObserverAndPostEvent(GetObserver(entity));
        }

        /// <summary>
        /// The square around where the entity stands whose half width is its sight range;
        /// Rect.Zero for an entity without a position.
        /// </summary>
        private static Rect MakeSightRect(Entity<Sim> entity, SightComponent sightComponent)
        {
            if (!entity.HasComponent<PositionComponent>())
                return Rect.Zero;

            var sightRange = sightComponent.Attributes.SightRange;
            // With SightRange 5, the rect is 10 wide and 10 high.
            return new Rect(PositionComponent.GetPosition2(entity), sightRange * 2, sightRange * 2);
        }

        private void RefreshSightRect(Entity<Sim> entity)
        {
            var sightComponent = entity.GetComponent<SightComponent>();
            sightComponent.SightRect = MakeSightRect(entity, sightComponent);
        }

        /// <summary>
        /// Snapshots the rect now stored on the component; callers refresh first when they need the
        /// latest one.
        /// </summary>
        private static Observer<Sim> GetObserver(Entity<Sim> entity)
        {
            return new Observer<Sim>(entity, entity.GetComponent<SightComponent>().SightRect);
        }

        /// <summary>
        /// An entity gives sight while it is alive and not suspended.
        /// </summary>
        private static bool IsActive(Entity<Sim> entity)
        {
            return entity.IsAlive && !entity.HasComponent<SuspendedFlag>();
        }

        private void AddObserverAndPostEvent(Observer<Sim> observer)
        {
            mSightChecker.Add(observer.Entity);
            // The event is posted only when the checker actually kept the observer after Add.
            if (!mSightChecker.HasObserver(observer.Entity))
                return;

            mEventSystem.Post(ObserverAddedEvent.GetEvent(observer, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(observer.Entity)));
        }

        private void RemoveObserverAndPostEvent(Observer<Sim> observer)
        {
            // The commander is looked up before the observer is removed, and the removal event is
            // posted either way.
            var commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(observer.Entity);
            mSightChecker.RemoveObserver(observer.Entity);

            mEventSystem.Post(ObserverRemovedEvent.GetEvent(observer, commander));
        }

        private void TransferObserverAndPostEvents(Observer<Sim> observer, Entity<Sim> oldCommander, Entity<Sim> newCommander)
        {
            // The checker is told of every queued transfer, even when the commander has not
            // changed.
            mSightChecker.TransferObserver(observer.Entity);

            // Events are posted only when the commander actually changes. The removal for the old
            // commander comes before the addition for the new one.
            if (oldCommander != newCommander)
            {
                mEventSystem.Post(ObserverRemovedEvent.GetEvent(observer, oldCommander));
                // The addition event is posted only when the entity is still an observer after the
                // transfer.
                if (mSightChecker.HasObserver(observer.Entity))
                    mEventSystem.Post(ObserverAddedEvent.GetEvent(observer, newCommander));
            }
        }

        /// <summary>
        /// The SightChecker binding has to be in place before OnInitialize and DoProcess run, since
        /// both use mSightChecker.
        /// </summary>
        void IUse<SightChecker>.Bind(SightChecker service) => mSightChecker = service;
        void IUse<SightChecker>.Unbind(SightChecker service) => mSightChecker = null;

        void IUse<IEventSystem>.Bind(IEventSystem service) => mEventSystem = service;
        void IUse<IEventSystem>.Unbind(IEventSystem service) => mEventSystem = null;
    }
}
