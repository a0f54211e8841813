/*
 * Runs hosts, which are entities with a HostComponent that hold other entities as occupants. Event
 * handlers only queue work: load requests go onto the host's LoadRequests, and unloads go onto
 * EntitiesToUnload. Each step visits every host, first draining its unload queue and then
 * admitting queued loads up to its capacity. Loading attaches an OccupantComponent naming the
 * host, which lets an unloaded or killed occupant find its host later. At a host's Shutdown stage,
 * pending loads are admitted and every occupant is unloaded at once. The map bounds bound through
 * IUse are passed to every unload.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.EdgeDetection;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class HostProcessor : SimProcessorBase, IUse<RTSGameMap>
    {
        private static readonly Name sHostComponentLabel = new(nameof(HostComponent));
        private static readonly Name sHostEntityLabel = new(nameof(HostProcessor));

        private GridRect mGridRect;
        /// <summary>
        /// Shared by all hosts. ProcessLoadRequests clears and refills it for each host with the
        /// current occupants plus those loaded this step, and counts it against capacity.
        /// </summary>
        private readonly Collection<Entity<Sim>> mOccupantScratchpad = new();
        /// <summary>
        /// Set in OnInitialize to the entity process; every subscription, publish and helper call
        /// goes through it.
        /// </summary>
        private IEventBroadcaster mEventBroadcaster;

        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessHostDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HostProcessor()
        {
            // Built once from ProcessHost, so DoProcess hands the same delegate to the query each
            // step rather than converting the method group on every call.
            mProcessHostDelegate = ProcessHost;
        }

        #region IUse<RTSGameMap>

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            // Caches the map's bounds, which occupants are placed within on unload.
            mGridRect = service.GridRect;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The map is bound with the simulation's deferred context, before this runs.
            mEventBroadcaster = entityProcess;

            // Pooled component IDs for both component types are set up before any handler can
            // reserve a component. OnShutdown releases them in reverse order after unsubscribing.
            HostComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            OccupantComponent<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Each handler is removed with the same method in OnShutdown, so a handler added to
            // one list must also be added to the other.
            mEventBroadcaster.Subscribe<AddHostComponentRequestEvent>(AddHostComponentRequestEventHandler);
            mEventBroadcaster.Subscribe<SelfLoadRequestEvent>(SelfLoadRequestEventHandler);
            mEventBroadcaster.Subscribe<LoadEntityRequestEvent>(LoadEntityRequestEventHandler);
            mEventBroadcaster.Subscribe<UnloadEntityRequestEvent>(UnloadEntityRequestEventHandler);
            mEventBroadcaster.Subscribe<UnloadAllFromHostRequestEvent>(UnloadAllRequestEventHandler);
            mEventBroadcaster.Subscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster.Subscribe<EntitiesKilledEvent>(EntitiesKilledEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster.Unsubscribe<AddHostComponentRequestEvent>(AddHostComponentRequestEventHandler);
            mEventBroadcaster.Unsubscribe<SelfLoadRequestEvent>(SelfLoadRequestEventHandler);
            mEventBroadcaster.Unsubscribe<LoadEntityRequestEvent>(LoadEntityRequestEventHandler);
            mEventBroadcaster.Unsubscribe<UnloadEntityRequestEvent>(UnloadEntityRequestEventHandler);
            mEventBroadcaster.Unsubscribe<UnloadAllFromHostRequestEvent>(UnloadAllRequestEventHandler);
            mEventBroadcaster.Unsubscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEventBroadcaster.Unsubscribe<EntitiesKilledEvent>(EntitiesKilledEventHandler);

            OccupantComponent<Sim>.ShutdownPooledComponentID();
            HostComponent.ShutdownPooledComponentID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Each entity holding a HostComponent is processed once per step.
            entityProcess.EntitySystem.Query().HasAll<HostComponent>().Do(mProcessHostDelegate, entityProcess, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessHost(Entity<Sim> hostEntity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            HostComponent hostComponent = hostEntity.GetComponent<HostComponent>();

            // Unloads run before loads, so slots freed this step are already gone from Occupants
            // when ProcessLoadRequests copies them and checks capacity.
            ProcessEntitiesToUnload(hostEntity, hostComponent);
            ProcessLoadRequests(hostEntity, hostComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessEntitiesToUnload(Entity<Sim> hostEntity, HostComponent hostComponent)
        {
            // The count is fixed before the loop; each queued occupant's node is removed from the
            // host as it is unloaded. The queue is cleared after the loop.
            for (ushort i = 0, count = hostComponent.EntitiesToUnload.Count; i < count; ++i)
            {
                // The key is read before removal so it can be named in the assert and passed to
                // the unload helper.
                Entity<Sim> occupantEntity = hostComponent.EntitiesToUnload.GetNodeAtUnsafe(i).Key;

                // Removes from Occupants the entity at index i of the unload queue. The queue
                // itself does not change inside the loop, so indices stay aligned with the count
                // read at the start.
                bool success = hostComponent.RemoveNodeAt(i);

                if (!success)
                {
                    Assert.Fail($"Tried to remove node '{occupantEntity}' from host at index '{i}' failed.");
                }

                // The helper receives the map bounds and the broadcaster, and it runs even when
                // the removal above failed.
                HostHelper<Sim, HostComponent>.UnloadOccupantFromHost(occupantEntity,
                                        hostEntity,
                                        hostComponent,
                                        mGridRect,
                                        mEventBroadcaster);
            }

            // Cleared only after every entry is handled, since RemoveNodeAt reads the queue by
            // index.
            hostComponent.EntitiesToUnload.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessLoadRequests(Entity<Sim> hostEntity, HostComponent hostComponent)
        {
            // Starts from the host's current occupants, so the capacity check counts them together
            // with each occupant loaded below.
            mOccupantScratchpad.Clear();
            mOccupantScratchpad.AddRange(hostComponent.Occupants);

            for (int i = 0, count = hostComponent.LoadRequests.Count; i < count; ++i)
            {
                LoadRequest loadRequest = hostComponent.LoadRequests[i];

                // Once the count reaches HostCapacity, no further request is tried, and the
                // remaining requests are still dropped by the Clear below. For example, with
                // capacity 4, three occupants and three requests, the first request can fill the
                // last slot and the other two are discarded.
                if (mOccupantScratchpad.Count >= hostComponent.Attributes.HostCapacity)
                {
                    break;
                }

                // Loading can fail per occupant: one that is gone or already in a host, or one
                // too big for the slots left.
                bool loadSuccessful = HostHelper<Sim, HostComponent>.TryLoadIntoHost(loadRequest.Occupant,
                                                                            hostComponent,
                                                                            loadRequest.OccupantAttributes);

                if (loadSuccessful)
                {
                    // Added here so the next iteration's capacity check counts it.
                    mOccupantScratchpad.Add(loadRequest.Occupant);

                    LoadOccupantIntoHost(loadRequest.Occupant, hostEntity, hostComponent, loadRequest.OccupantAttributes);
                }
            }

            // Every request is consumed this step, whether it loaded, failed or was skipped at
            // capacity.
            hostComponent.LoadRequests.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadOccupantIntoHost(Entity<Sim> occupantEntity, Entity<Sim> hostEntity, HostComponent hostComponent, IOccupantAttributes occupantAttributes)
        {
            // Recorded as an occupant (it leaves the map) so that a later unload pass can remove
            // it.
            HostHelper<Sim, HostComponent>.LoadOccupantIntoHost(occupantEntity, hostEntity, hostComponent, occupantAttributes, mEventBroadcaster);

            // The component records the host, which HandleOccupantDestruction later reads to find
            // the host to unload from.
            OccupantComponent<Sim> occupantComponent = OccupantComponent<Sim>.Reserve(hostEntity, occupantAttributes);

            occupantEntity.AddComponent(occupantComponent);

            // The host's load action runs with the occupant as its principal and the host as its
            // accessory; a host without one runs none.
            ActionHelper.TryExecuteAction(occupantEntity, ActionHelper.GetAccessoryBasedOnEntity(hostEntity), hostComponent.OnLoadActionProvider, mEventBroadcaster);
        }

        /// <summary>
        /// Runs the host's unload action for the occupant unless the occupant is already queued to
        /// unload. It does not queue the occupant itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnloadOccupant(Entity<Sim> hostEntity, Entity<Sim> occupantEntity, bool skipOnUnloadEffects = false)
        {
            // An occupant already queued to unload has its request in flight, so a second
            // request is not sent.
            if (!hostEntity.TryGetComponent(out HostComponent hostComponent))
            {
                Assert.Fail($"CANNOT UNLOAD: {occupantEntity}. Host Entity is not valid");

                return;
            }

            // Because HandleOccupantDestruction queues the occupant right after this returns, a
            // repeat call for the same occupant within one step finds it queued and the unload
            // action runs only once.
            if (hostComponent.EntitiesToUnload.ContainsKey(occupantEntity))
            {
                return;
            }

            // The host's unload action runs as the occupant leaves; a host without one runs none.
            ActionHelper.TryExecuteAction(occupantEntity, ActionHelper.GetAccessoryBasedOnEntity(hostEntity), hostComponent.OnUnloadActionProvider, mEventBroadcaster);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueLoadRequest(Entity<Sim> hostEntity, Entity<Sim> occupant, IOccupantAttributes occupantAttributes)
        {
            // This only queues the request; loading happens at the host's next
            // ProcessLoadRequests, where capacity and per-occupant checks apply.
            LoadRequest loadRequest = new LoadRequest(occupant, occupantAttributes);

            // GetComponent expects a HostComponent; the only caller checks for one before calling.
            hostEntity.GetComponent<HostComponent>().LoadRequests.Add(loadRequest);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueAllOccupantsToUnload(HostComponent hostComponent)
        {
            for (int i = 0, count = hostComponent.Occupants.Count; i < count; ++i)
            {
                Entity<Sim> occupantEntity = hostComponent.Occupants[i];

                // Each occupant is queued to unload with the host, its node still in the host.
                hostComponent.EntitiesToUnload[occupantEntity] = occupantEntity;
            }
        }

        /// <summary>
        /// Called at a host's Shutdown stage. Pending loads are admitted first, then every
        /// occupant, new ones included, is queued and unloaded at once instead of waiting for the
        /// next step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleHostDestruction(Entity<Sim> hostEntity)
        {
            // Every entity reaching Shutdown comes through here, and those without a HostComponent
            // are ignored.
            if (!hostEntity.Has<HostComponent>())
            {
                return;
            }

            HostComponent hostComponent = hostEntity.GetComponent<HostComponent>();

            ProcessLoadRequests(hostEntity, hostComponent);
            EnqueueAllOccupantsToUnload(hostComponent);
            ProcessEntitiesToUnload(hostEntity, hostComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOccupantDestruction(Entity<Sim> occupantEntity, bool skipOnUnloadEffects = false)
        {
            // An invalid entity asserts. An occupant without an OccupantComponent, or one whose
            // host is gone or no longer has a HostComponent, is left alone without error.
            if (!occupantEntity.IsValid)
            {
                Assert.Fail($"CANNOT UNLOAD: {occupantEntity}. Occupant Entity is not valid");
                return;
            }

            if (!occupantEntity.TryGetComponent(out OccupantComponent<Sim> occupantComponent))
            {
                return;
            }

            Entity<Sim> hostEntity = occupantComponent.Host;

            if (!hostEntity.IsValid)
            {
                return;
            }

            if (!hostEntity.TryGetComponent(out HostComponent hostComponent))
            {
                return;
            }

            // The action runs before queueing, because UnloadOccupant skips any occupant already
            // in the queue.
            UnloadOccupant(hostEntity, occupantEntity, skipOnUnloadEffects);

            // The occupant's node is queued for removal at the host's next step; one already
            // absent from the host is skipped without error.
            hostComponent.RemoveNodeWithKeyOrIgnore(occupantEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddHostComponentRequestEventHandler(AddHostComponentRequestEvent ev)
        {
            // A second HostComponent on the same entity is refused with an assert.
            if (ev.Entity.Has<HostComponent>())
            {
                Assert.Fail("entity already has host component");

                return;
            }

            HostComponent hostComponent = HostComponent.Reserve(ev.HostAttributes,
                                                                ev.Policy,
                                                                ev.OnLoadAction,
                                                                ev.OnUnloadAction,
                                                                ev.DeathPenaltyAction,
                                                                ev.UseSuspension);

            ev.Entity.AddComponent(hostComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelfLoadRequestEventHandler(SelfLoadRequestEvent ev)
        {
            // An invalid entity, or a missing Position3DModel on either entity, ends the handler
            // with no move and no event.
            if (!ev.Occupant.IsValid)
            {
                return;
            }

            if (!ev.Host.IsValid)
            {
                return;
            }

            if (!ev.Host.TryGetComponent(out Position3DModel hostTransform) ||
                !ev.Occupant.TryGetComponent(out Position3DModel occupantTransform))
            {
                return;
            }

            // A self load snaps the occupant to the host's place and facing, and a change event is
            // then published so listeners see the move.
            occupantTransform.Adopt(hostTransform);

            // The event carries the occupant's position after Adopt.
            var occupantPositionChangedEvent = PositionChangedEvent.GetEvent(ev.Occupant, occupantTransform.Position);

            mEventBroadcaster.Publish(occupantPositionChangedEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadEntityRequestEventHandler(LoadEntityRequestEvent ev)
        {
            // Only the host component is checked here; capacity is checked when the request is
            // processed.
            if (!ev.Host.TryGetComponent(out HostComponent hostComponent))
            {
                Assert.Fail("CANNOT ENQUEUE LOAD REQUEST: Host Entity is not valid");

                return;
            }

            // No load request is queued while the host's unload queue is at its capacity.
            if (hostComponent.EntitiesToUnload.IsFull)
            {
                Assert.Fail("RESTRUCTION: HOST IS FULL OF OCCUPANT. PLEASE CHECK THE OCCUPANT CAPACITY OF THE HOST OR ITS SIZE");

                return;
            }

            EnqueueLoadRequest(ev.Host, ev.Occupant, ev.OccupantAttributes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnloadAllRequestEventHandler(UnloadAllFromHostRequestEvent ev)
        {
            Entity<Sim> host = ev.Host;

            if (!host.TryGetComponent(out HostComponent hostComponent))
            {
                Assert.Fail("Host Entity is not valid");

                return;
            }

            if (hostComponent.LoadRequests.Count <= 0)
            {
                return;
            }

            // Each occupant with a pending load request goes through HandleOccupantDestruction,
            // which acts only on an occupant that already carries an OccupantComponent with a live
            // host. The requests themselves stay queued.
            for (int i = 0, count = hostComponent.LoadRequests.Count; i < count; ++i)
            {
                Entity<Sim> loadRequestOccupant = hostComponent.LoadRequests[i].Occupant;

                HandleOccupantDestruction(loadRequestOccupant);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnloadEntityRequestEventHandler(UnloadEntityRequestEvent ev)
        {
            // An unload request takes the same path as an occupant's death: the unload action runs
            // and the occupant is queued for the host's next step.
            HandleOccupantDestruction(ev.Occupant);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Only the Shutdown stage is handled; every other stage is ignored.
            switch (ev.NewStage)
            {
                case EntityLifetimeStage.Shutdown:
                    {
                        HandleHostDestruction(ev.UpdatedEntity);

                        break;
                    }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntitiesKilledEventHandler(EntitiesKilledEvent ev)
        {
            // Only killed entities that are occupants are handled here; host teardown is driven by
            // the Shutdown lifetime stage instead.
            for (var i = 0; i < ev.KilledEntities.Count; i++)
            {
                // Killed entities are read by index from the keys of KilledEntities.
                var killedEntity = ev.KilledEntities.Keys[i];

                if (killedEntity.Has<OccupantComponent<Sim>>())
                {
                    HandleOccupantDestruction(killedEntity);
                }
            }
        }
    }
}
