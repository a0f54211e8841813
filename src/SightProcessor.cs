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
    /// <summary>
    /// Keeps the sight checker's observers and the entities' sight rects in step with entity
    /// lifetime, commander ownership and suspension. It posts observer events as these change.
    /// </summary>
    public sealed class SightProcessor : SimProcessorBase, IUse<SightChecker>, IUse<IEventSystem>
    {
        private readonly Action<Entity<Sim>> mRefreshSightRectDelegate;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mUpdateObserverInSpatialGridDelegate;

        private static readonly Name sSightComponentLabel = new Name("SightComponent");

        private static readonly Name sObserverUpdateScratchLabel = new Name("SightProcessor.ObserverUpdateScratchpad");

        private readonly Collection<ObserverUpdate> mObserverUpdateScratchpad =
            new Collection<ObserverUpdate>(sObserverUpdateScratchLabel);

        private SightChecker mSightChecker;

        private IEventSystem mEventSystem;

        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var contentModifyComponentEventSegment = entityProcess.Events.ModifyComponentEvent;
            // A SightComponent being added or removed both refresh the sight rect.
            contentModifyComponentEventSegment.AddEntryHandler(sSightComponentLabel, mRefreshSightRectDelegate);
            contentModifyComponentEventSegment.AddExitHandler(sSightComponentLabel, mRefreshSightRectDelegate);
            entityProcess.Entities.CommanderModified.AddHandler(mUpdateObserverInSpatialGridDelegate);

            mEventSystem.GetEvent<CommanderCreatedEvent<Sim>>().AddHandler(OnCommanderCreatedEvent);
            mEventSystem.GetEvent<CommanderOwnershipChangedEvent<Sim>>().AddHandler(OnCommanderOwnershipChangedEvent);
            mEventSystem.GetEvent<EntityLifetimeStageEvent<Sim>>().AddHandler(OnEntityLifetimeStageEvent);
            mEventSystem.GetEvent<EntityInitializationCompleteEvent<Sim>>().AddHandler(OnEntityInitializationCompleteEvent);
            mEventSystem.GetEvent<EntitiesKilledEvent>().AddHandler(OnEntitiesKilledEvent);
            mEventSystem.GetEvent<EntitySuspensionStateChangedEvent<Sim>>().AddHandler(OnEntitySuspensionStateChanged);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Shutdown removes the same handlers that OnInitialize added.
            mEventSystem.GetEvent<CommanderCreatedEvent<Sim>>().RemoveHandler(OnCommanderCreatedEvent);
            mEventSystem.GetEvent<CommanderOwnershipChangedEvent<Sim>>().RemoveHandler(OnCommanderOwnershipChangedEvent);
            mEventSystem.GetEvent<EntityLifetimeStageEvent<Sim>>().RemoveHandler(OnEntityLifetimeStageEvent);
            mEventSystem.GetEvent<EntityInitializationCompleteEvent<Sim>>().RemoveHandler(OnEntityInitializationCompleteEvent);
            mEventSystem.GetEvent<EntitySuspensionStateChangedEvent<Sim>>().RemoveHandler(OnEntitySuspensionStateChanged);
            mEventSystem.GetEvent<EntitiesKilledEvent>().RemoveHandler(OnEntitiesKilledEvent);

            var contentModifyComponentEventSegment = entityProcess.Events.ModifyComponentEvent;
            contentModifyComponentEventSegment.RemoveEntryHandler(sSightComponentLabel, mRefreshSightRectDelegate);
            contentModifyComponentEventSegment.RemoveExitHandler(sSightComponentLabel, mRefreshSightRectDelegate);
            entityProcess.Entities.CommanderModified.RemoveHandler(mUpdateObserverInSpatialGridDelegate);

            Clear();
        }

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Observers flagged for linking are added once, and the flag is cleared straight after
            // so they are not linked again.
            var entities = entityProcess.Entities.Raw;
            foreach (var entity in entities)
            {
                var observer = Observer<Sim>.Get(entity);
                if (!observer.NeedsLinkOnProcess)
                    continue;

                AddObserverAndPostEvent(observer);
                observer.NeedsLinkOnProcess = false;
            }

            // Ownership changes queued by the event handler are applied once per process. The
            // batch is added to the consistency record before the scratchpad is cleared.
            if (!mObserverUpdateScratchpad.IsEmpty)
            {
                foreach (var observerUpdate in mObserverUpdateScratchpad)
                {
                    TransferObserverAndPostEvents(observerUpdate.Observer, observerUpdate.OldCommander, observerUpdate.NewCommander);
                }
                consistencyRecord?.Add(new MergeableCollectionReference<ObserverUpdate>(mObserverUpdateScratchpad));
                mObserverUpdateScratchpad.Clear();
            }

            var entityView = entityProcess.Entities;
            foreach (var entity in entityView)
            {
                // Entities whose world is behind the current world get their sight rect rebuilt.
                if (!entity.World.IsAtOrAfter(World))
                    mRefreshSightRectDelegate(entity);

                // Commanders still waiting for a commander sight update are left out of the grid
                // update here.
                if (entity.World < entity.LatestWorldUpdate &&
                    (!Commander<Sim>.HasComponent(entity) || !Commander<Sim>.Get(entity).NeedsCommanderSightUpdate))
                    UpdateObserverInSpatialGrid(entity, consistencyRecord);
            }

            PostUpdateEventIfNeeded();
        }

        private void UpdateObserverInSpatialGrid(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var sightComponent = SightComponent.Get(entity);
            // Inactive or concealed entities are taken out of the grid rather than moved.
            if (!entity.IsActive || sightComponent.IsConcealed)
                mSightChecker.Remove(entity);
            else
            {
                var observerRect = sightComponent.SightRect;

                var entityTransform = entity.Transform;
                // Without a transform, the sight rect is used as stored.
                if (entityTransform != null)
                {
                    observerRect = new Rect(
                        observerRect.X + entityTransform.Position.x,
                        observerRect.Total.y,
                        observerRect.Value,
                        -observerRect.Total);
                }

                mSightChecker.UpdateObserverPosition(entity, observerRect);
            }
        }

        private void PostUpdateEventIfNeeded()
        {
            // An observer woken at world W can be reported as handled no earlier than W + 2. For
            // example, waking at world 10 allows a report at 12.
            const int kDelayBeforeUpdateAfterWake = 2;
            var updatedEntities = new Collection<Entity<Sim>>();
            var entities = mEntityProcess.Entities.GetEntitiesWithComponent<Observer<Sim>>();

            foreach (var entity in entities)
            {
                var observer = Observer<Sim>.Get(entity);

                // HandledVisionChange makes each vision change be reported once. It stays set
                // until the else branch clears it.
                if (World >= observer.LatestWakeWorldStamp + kDelayBeforeUpdateAfterWake &&
                    !observer.NeedsLinkOnProcess && !observer.HandledVisionChange &&
                    mSightChecker.UpdateWasHandled(entity))
                {
                    observer.HandledVisionChange = true;
                    updatedEntities.Add(entity);
                }
                else if (World < observer.LatestWakeWorldStamp + kDelayBeforeUpdateAfterWake ||
                         observer.NeedsLinkOnProcess)
                {
                    //will need observer to to be sent to new grid
                    if (observer.NeedsLinkOnProcess)
                    {
                        AddObserverAndPostEvent(observer);
                        observer.NeedsLinkOnProcess = false;
                    }

                    observer.HandledVisionChange = false;
                }
            }

            if (!updatedEntities.IsEmpty)
            {
                mEventSystem.GetEvent<ObserverEntitiesUpdatedEvent>().Post(e =>
                {
                    // An owner is set only when exactly one entity was updated; with several,
                    // owner is null.
                    e.owner = updatedEntities.Count == 1 ? updatedEntities[0] : null;
                    e.entities = updatedEntities;
                });
            }
        }

        private void OnCommanderCreatedEvent(CommanderCreatedEvent<Sim> ev)
            => AddObserverAndPostEvent(Observer<Sim>.Get(ev.entity));

        /// <summary>
        /// Ownership changes are queued here and applied in DoProcess.
        /// </summary>
        private void OnCommanderOwnershipChangedEvent(CommanderOwnershipChangedEvent<Sim> ev)
            => mObserverUpdateScratchpad.Add(new ObserverUpdate(Observer<Sim>.Get(ev.entity), ev.oldCommanderEntity, ev.newCommanderEntity));

        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only killable lifetime stages of entities with a SightComponent remove observers.
            if (!ev.IsKillable)
                return;

            var entity = ev.Entity;

            if (!entity.HasComponent<SightComponent>())
                return;

            if (Observer<Sim>.HasComponent(entity))
                RemoveObserverAndPostEvent(Observer<Sim>.Get(entity));

            mSightChecker.Remove(entity);
        }

        private void OnEntityInitializationCompleteEvent(EntityInitializationCompleteEvent<Sim> ev)
        {
            mRefreshSightRectDelegate(ev.entity);
            UpdateObserverInSpatialGrid(ev.entity, Session.Consistency);
        }

        private void OnEntitySuspensionStateChanged(EntitySuspensionStateChangedEvent<Sim> ev)
        {
            var entity = ev.Entity;

            if (!entity.HasComponent<Observer<Sim>>())
                return;

            var observer = Observer<Sim>.Get(entity);

            if (entity.IsActive)
            {
                observer.LatestWakeWorldStamp = World;
                AddObserverAndPostEvent(observer);
            }
            else
            {
                // A suspended observer gets a new empty attackable set, and an empty update is
                // posted with the entity as owner.
                observer.IsAttackableBy = new HashSet<Entity<Sim>>();
                mEventSystem.GetEvent<ObserverEntitiesUpdatedEvent>().Post(e =>
                {
                    e.owner = entity;
                    e.entities = new Collection<Entity<Sim>>();
                });
            }
        }

        private void OnEntitiesKilledEvent(EntitiesKilledEvent ev)
        {
            for (var i = ev.entities.Count - 1; i >= 0; i--)
            {
                var entity = ev.entities[i];

                if (!Observer<Sim>.HasComponent(entity))
                    continue;

                var observer = Observer<Sim>.Get(entity);

                RemoveObserverAndPostEvent(observer);
            }
        }

        /// <summary>
        /// Returns Rect.Undefined when there is no mount or the mount transform is undefined. Range
        /// is scaled by 10000 world units per inch and truncated, so a range of 2.5 becomes 25000.
        /// </summary>
        private static Rect MakeSightRect(Entity<Sim> entity, SightComponent sightComponent)
        {
            const double kInchesToWorldUnits = 10000.0;
            var halfSightAngle = sightComponent.SightAngleDegrees / 2;

            var mount = sightComponent.Mount;
            var mountTransform = mount != null ? mount.UpdateTransform(entity) : Transform.Undefined;
            if (mountTransform.Equals(Transform.Undefined))
                return Rect.Undefined;

            var sightRange = (int)(sightComponent.SightRange * kInchesToWorldUnits);
            var heading = mountTransform.Heading + halfSightAngle;
            return new Rect(0, sightRange, -halfSightAngle, heading);
        }

        private void AddObserverAndPostEvent(Observer<Sim> observer)
        {
            mSightChecker.Add(observer.Entity);

            mEventSystem.GetEvent<ObserverUpdatedEvent>().Post(e =>
            {
                e.entity = observer.Entity;
                e.commanderEntity = observer.OwningCommander;
            });
        }

        private void RemoveObserverAndPostEvent(Observer<Sim> observer)
        {
            mSightChecker.RemoveObserver(observer.Entity);

            mEventSystem.GetEvent<ObserverRemovedEvent>().Post(e =>
            {
                e.entity = observer.Entity;
                e.commanderEntity = observer.OwningCommander;
            });
        }

        private void TransferObserverAndPostEvents(Observer<Sim> observer, Entity<Sim> oldCommander, Entity<Sim> newCommander)
        {
            // Read before TransferObserver so the update event carries the handled state from
            // before the transfer.
            var updateHandled = observer.IsAwake && mSightChecker.UpdateWasHandled(observer.Entity);
            mSightChecker.TransferObserver(observer.Entity);

            // Events are posted only when the commander actually changes. The removal for the old
            // commander comes before the update for the new one.
            if (oldCommander != newCommander)
            {
                mEventSystem.GetEvent<ObserverRemovedEvent>().Post(e =>
                {
                    e.entity = observer.Entity;
                    e.commanderEntity = oldCommander;
                });
                mEventSystem.GetEvent<ObserverUpdatedEvent>().Post(e =>
                {
                    e.entity = observer.Entity;
                    e.commanderEntity = newCommander;
                    e.updateHandled = updateHandled;
                });
            }
        }

        void IUse<SightChecker>.Bind(SightChecker service) => mSightChecker = service;
        void IUse<SightChecker>.Unbind(SightChecker service) => mSightChecker = null;

        void IUse<IEventSystem>.Bind(IEventSystem service) => mEventSystem = service;
        void IUse<IEventSystem>.Unbind(IEventSystem service) => mEventSystem = null;
    }
}
