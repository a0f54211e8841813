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
    /// <summary>
    /// Handles the loading of units into hosts and their unloading. It reacts to request, destroy
    /// and kill events and processes hosts each step.
    /// </summary>
    public sealed class HostProcessor : SimProcessorBase, IUse<RTSGameMap>
    {
        private static readonly Name sHostComponentLabel = new(nameof(HostComponent));
        private static readonly Name sHostEntityLabel = new(nameof(HostProcessor));

        private GridRect mGridRect;
        private HeightGridLayer mHeightGridLayer;
        private readonly Collection<Entity<Sim>> mOccupantScratchpad = new();
        private IEventBroadcaster mEventBroadcaster;

        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessHostDelegate;

        #region IUse<RTSGameMap>

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            // Caches the map's content bounds and height layer, which are used to place occupants
            // on unload.
            mGridRect = service.ContentRect.ToGrid();
            mHeightGridLayer = service.HeightGridLayer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            SimService.Instance.Use<Carbon.Core.Map.RTSGameMap>(this);
            mEventBroadcaster = SimService.Instance.EventBroadcaster;

            IEntityStateManagement<Sim> entityManager = SimService.Instance.EntityManager;

            // Registers this processor as an entity so that ForEach can select hosts for it.
            entityManager.Acquire(sHostEntityLabel, this, out Entity<Sim> entity);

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
            SimService.Instance.Unuse<RTSGameMap>(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            SimService.Instance.EntityManager.ForEach<HostProcessor>(mProcessHostDelegate, entityProcess, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessHost(Entity<Sim> hostEntity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Unloading runs before loading, so an occupant queued for unload is not counted as
            // still present when new requests are checked.
            HostComponent hostComponent = hostEntity.GetDataOnly<HostComponent>();

            ProcessEntitiesToUnload(hostEntity, hostComponent);
            ProcessLoadRequests(hostEntity, hostComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessEntitiesToUnload(Entity<Sim> hostEntity, HostComponent hostComponent)
        {
            // The count is fixed before the loop while nodes are removed by index, which shifts
            // the remaining nodes. The collection is cleared after the loop.
            for (ushort i = 0, count = hostComponent.EntitiesToUnload.Count; i < count; ++i)
            {
                Entity<Sim> occupantEntity = hostComponent.EntitiesToUnload.GetNodeAtUnsafe(i).Key;

                // A failed removal only asserts. The occupant is still unloaded below.
                bool success = hostComponent.RemoveNodeAt(i);

                if (!success)
                {
                    Assert.Fail($"Tried to remove node '{occupantEntity}' from host at index '{i}' failed.");
                }

                occupantEntity.Invoke(SimEntityTypeLogic.UnloadFromHost,
                                        hostEntity,
                                        mHeightGridLayer,
                                        mGridRect);
            }

            hostComponent.EntitiesToUnload.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessLoadRequests(Entity<Sim> hostEntity, HostComponent hostComponent)
        {
            // Fills the scratchpad with the current occupants, so its fullness reflects host
            // capacity.
            hostEntity.Invoke(SimEntityTypeLogic.GetOccupants,
                                mOccupantScratchpad);

            for (ushort i = 0, count = hostComponent.LoadRequests.Count; i < count; ++i)
            {
                LoadRequest loadRequest = hostComponent.LoadRequests[i];

                // Once the host is full, the remaining requests are dropped without being
                // released, because LoadRequests is cleared after the loop.
                if (mOccupantScratchpad.Full())
                {
                    break;
                }

                // Loading can fail per occupant. Its request is released either way.
                bool loadSuccessful = loadRequest.OccupantEntity.Invoke(SimEntityTypeLogic.TryLoadIntoHost,
                                                                            hostEntity,
                                                                            mHeightGridLayer,
                                                                            mGridRect,
                                                                            loadRequest.OccupantAttributes.EdgeDetectionEnumFlags);

                if (loadSuccessful)
                {
                    // Added to the scratchpad so that later requests in the same pass see the
                    // reduced capacity.
                    mOccupantScratchpad.Add(loadRequest.OccupantEntity);

                    LoadOccupantIntoHost(loadRequest.OccupantEntity, hostEntity, hostComponent, loadRequest.OccupantAttributes);
                }

                SimService.Instance.EntityCreationHandler.TryReleaseLoadRequestRemoval(loadRequest, out var _);
            }

            // Every request is consumed in one pass, whether it was loaded or skipped.
            hostComponent.LoadRequests.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadOccupantIntoHost(Entity<Sim> occupantEntity, Entity<Sim> hostEntity, HostComponent hostComponent, IOccupantAttributes occupantAttributes)
        {
            // Components that are not sim components go directly onto the occupant using this
            // override record. Sim components are submitted through the creation handler.
            var overrideDict = this.NonSimComponentOverrideRecord;

            for (ushort i = 0, count = occupantAttributes.GetNonSimComponentCount(); i < count; ++i)
            {
                IEntityComponent entityComponent = occupantAttributes.ProduceNonSimComponent(i);

                if (entityComponent is ISimComponent simComponent)
                {
                    SimService.Instance.EntityCreationHandler.SubmitSimComponent(occupantEntity, simComponent);
                }
                else
                {
                    entityComponent.AddToEntity(occupantEntity, overrideDict);
                }
            }

            // Recorded as an occupant so that a later unload pass will remove it.
            hostComponent.EntitiesToUnload.Add(occupantEntity, occupantEntity);

            OccupantComponent<Sim> occupantComponent = OccupantComponent<Sim>.Reserve(hostEntity, occupantAttributes);

            SimService.Instance.EntityCreationHandler.SubmitSimComponent(occupantEntity, occupantComponent);

            var payload = new LoadIntoHostRequestEvent(hostEntity, occupantEntity, occupantAttributes);

            mEventBroadcaster.Publish(payload);

            mEventBroadcaster.Publish(LoadedIntoHostEvent.GetEvent(occupantEntity));

            // OnLoadActionProvider must not be null here, unlike the unload action, which is
            // null-checked.
            hostComponent.OnLoadActionProvider.Invoke(occupantEntity, hostEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnloadOccupant(Entity<Sim> hostEntity, Entity<Sim> occupantEntity, bool skipOnUnloadEffects = false)
        {
            // An unload request already on the occupant means one is in flight, so a second
            // request is not sent.
            if (occupantEntity.Has<UnloadFromHostRequestEvent>())
            {
                return;
            }

            if (!hostEntity.TryGetDataOnly(out HostComponent hostComponent))
            {
                Assert.Fail($"CANNOT UNLOAD: {occupantEntity}. Host Entity is not valid");

                return;
            }

            UnloadFromHostRequestEvent unloadFromHostRequestEvent = UnloadFromHostRequestEvent.GetEvent(hostEntity: hostEntity,
                                                                                                        occupantEntity: occupantEntity,
                                                                                                        skipOnUnloadEffects: skipOnUnloadEffects);

            mEventBroadcaster.Publish(unloadFromHostRequestEvent);
            // Resets the occupant's emotion data to the default when it leaves.
            occupantEntity.AddDataOnly(EntityEmotionComponent.kDefaultValue);

            var postOccupantRemovedEvent = LoadedFromHostEvent.GetEvent(occupantEntity);

            mEventBroadcaster.Publish(postOccupantRemovedEvent);

            hostComponent.OnUnloadActionProvider?.Invoke(occupantEntity, hostEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueLoadRequest(Entity<Sim> hostEntity, Entity<Sim> occupant, IOccupantAttributes occupantAttributes)
        {
            LoadRequest loadRequest;

            loadRequest.HostEntity = hostEntity;
            loadRequest.OccupantEntity = occupant;
            loadRequest.OccupantAttributes = occupantAttributes;

            hostEntity.InvokeUnpacked(SimEntityTypeLogic.EnqueueLoadRequest, loadRequest);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueAllOccupantsToUnload(HostComponent hostComponent)
        {
            for (ushort i = 0, count = hostComponent.EntitiesToUnload.Count; i < count; ++i)
            {
                Entity<Sim> occupantEntity = hostComponent.EntitiesToUnload.GetNodeAtUnsafe(i).Key;

                if (occupantEntity.TryGetNonPointer(out Sim sim))
                {
                    sim.Get<EntityAliveComponent>().IsAlive = false;
                }

                occupantEntity.Invoke(SimEntityTypeLogic.AddHostHandleDataOnly);
            }
        }

        /// <summary>
        /// Pending loads are flushed first so that occupants loaded in this step are also marked
        /// and unloaded with the host.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleHostDestruction(Entity<Sim> hostEntity)
        {
            if (!hostEntity.Has<HostComponent>())
            {
                return;
            }

            HostComponent hostComponent = hostEntity.GetDataOnly<HostComponent>();

            ProcessLoadRequests(hostEntity, hostComponent);
            EnqueueAllOccupantsToUnload(hostComponent);
            ProcessEntitiesToUnload(hostEntity, hostComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOccupantDestruction(Entity<Sim> occupantEntity, bool skipOnUnloadEffects = false)
        {
            if (occupantEntity.IsNotValid)
            {
                Assert.Fail($"CANNOT UNLOAD: {occupantEntity}. Occupant Entity is not valid");
                return;
            }

            // An entity without an occupant component is not inside a host, so there is nothing to
            // do.
            if (!occupantEntity.TryGetDataOnly(out OccupantComponent<Sim> occupantComponent))
            {
                return;
            }

            Entity<Sim> hostEntity = occupantComponent.Host;

            if (hostEntity.IsNotValid)
            {
                return;
            }

            if (!hostEntity.TryGetDataOnly(out HostComponent hostComponent))
            {
                return;
            }

            UnloadOccupant(hostEntity, occupantEntity, skipOnUnloadEffects);

            // If the occupant is already absent from the host, removal is skipped without error.
            hostComponent.RemoveNodeWithKeyOrIgnore(occupantEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddHostComponentRequestEventHandler(AddHostComponentRequestEvent ev)
        {
            // Only one host component is allowed per entity.
            if (ev.HostEntity.Has<HostComponent>())
            {
                Assert.Fail("entity already has host component");

                return;
            }

            HostComponent hostComponent = HostComponent.Reserve(ev.HostAttributes,
                                                                ev.UnloadPolicy,
                                                                ev.OnLoadActionProvider,
                                                                ev.OnUnloadActionProvider,
                                                                ev.DeathPenaltyActionProvider,
                                                                ev.UseSuspension);

            SimService.Instance.EntityCreationHandler.SubmitSimComponent(ev.HostEntity, hostComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelfLoadRequestEventHandler(SelfLoadRequestEvent ev)
        {
            if (ev.Occupant.IsNotValid)
            {
                return;
            }

            if (ev.Host.IsNotValid)
            {
                return;
            }

            if (!ev.Occupant.TryGetNonPointer(out Sim occupantSim) ||
                !ev.Host.TryGetNonPointer(out Sim hostSim))
            {
                Assert.Fail($"Tried to self load entities that were not {nameof(TransitionaryPointer<Sim>)} based. Host:{ev.Host} Occupant:{ev.Occupant}.");

                return;
            }

            if (!hostSim.TryGetComponent(out TransformComponent hostTransform) ||
                !occupantSim.TryGetComponent(out TransformComponent occupantTransform))
            {
                return;
            }

            // A self load snaps the occupant to the host's transform, and change events are then
            // published so listeners see the move.
            occupantTransform.CopyStateFrom(hostTransform);

            var occupantPositionChangedEvent = PositionChangedEvent.GetEvent(ev.Occupant, occupantTransform.Position);

            mEventBroadcaster.Publish(occupantPositionChangedEvent);

            var occupantRotationChangedEvent = RotationChangedEvent.GetEvent(ev.Occupant, occupantTransform.Rotation);

            mEventBroadcaster.Publish(occupantRotationChangedEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadEntityRequestEventHandler(LoadEntityRequestEvent ev)
        {
            if (!ev.Host.TryGetDataOnly(out HostComponent hostComponent))
            {
                Assert.Fail("CANNOT ENQUEUE LOAD REQUEST: Host Entity is not valid");

                return;
            }

            // Rejects the request when the occupant set is already at capacity. Pending requests
            // are not counted.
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

            if (!host.TryGetDataOnly(out HostComponent hostComponent))
            {
                Assert.Fail("Host Entity is not valid");

                return;
            }

            // Only occupants still in pending load requests are handled here, not those already
            // loaded.
            if (hostComponent.LoadRequests.Count <= 0)
            {
                return;
            }

            for (ushort i = 0, count = hostComponent.LoadRequests.Count; i < count; ++i)
            {
                Entity<Sim> loadRequestOccupant = hostComponent.LoadRequests[i].OccupantEntity;

                HandleOccupantDestruction(loadRequestOccupant, ev.SkipOnUnloadEffects);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnloadEntityRequestEventHandler(UnloadEntityRequestEvent ev)
        {
            HandleOccupantDestruction(ev.OccupantEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // Every destroyed entity is passed along, and HandleHostDestruction ignores entities
            // that are not hosts.
            switch (ev.Type)
            {
                case LifetimeStageEventType.Destroy:
                    {
                        HandleHostDestruction(ev.Entity);

                        break;
                    }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntitiesKilledEventHandler(EntitiesKilledEvent ev)
        {
            for (var i = 0; i < ev.KilledEntities.Count; i++)
            {
                var killedEntity = ev.KilledEntities[i];

                if (killedEntity.Has<OccupantComponent<Sim>>())
                {
                    HandleOccupantDestruction(killedEntity);
                }
            }
        }
    }
}
