namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events.Systems;
    using Carbon.Core.Map;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Services;
    using Carbon.Logging;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Manages queued constructions in batch for all constructing entities in the simulation.
    /// </summary>
    public class ConstructionQueueProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<RTSGameMap>
    {
        /// <summary>
        /// mInventoryInvoiceScratchpad is reused across constructors and cleared before each use,
        /// so it is valid only within a single request pass.
        /// </summary>
        private static readonly Name sConstructorLabel;
        private readonly Collection<InventoryInvoice<Sim>> mInventoryInvoiceScratchpad = new Collection<InventoryInvoice<Sim>>();
        private readonly Collection<EnqueueConstructionRequest> mEnqueueConstructionRequests = new Collection<EnqueueConstructionRequest>();
        private GameAttributes mGameAttributes;
        private RTSGameMap mRTSGameMap;
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessConstructorDelegate;

        /// <summary>
        /// Creates the processor.
        /// </summary>
        public ConstructionQueueProcessor()
        {
            // The delegate is cached once so that ExecuteAll does not allocate a new one every
            // tick.
            mProcessConstructorDelegate = ProcessConstructor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Requests only collect here; they are processed at the start of the next DoProcess.
            AddConnection<EnqueueConstructionRequestEvent>(EnqueueConstructionRequestEventHandler);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
        }

        /// <summary>
        /// Validates that the structures can be performed.
        /// Uses the QueuedConstructsCount on the entity to determine which constructs should be executed.
        /// </summary>
        /// <param name="entityProcess">The process providing the entities.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Pending requests are turned into queue entries before the constructors run, so a
            // request made this tick can be built in the same tick.
            ProcessEnqueueConstructionRequests(entityProcess);

            var constructorsSet = entityProcess.EntitySet<ConstructionStartedComponent, MapConstructorComponent>();
            if (constructorsSet.Count > 0)
            {
                constructorsSet.ExecuteAll(mProcessConstructorDelegate, entityProcess, consistencyRecord);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessEnqueueConstructionRequests(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Requests are matched in three passes: first to existing queues with the same
            // construction ID, then to free placeholder slots, and then to new placeholders. Each
            // pass removes what it matched.
            if (mEnqueueConstructionRequests.Count > 0)
            {
                // Find a free construction slot.
                using (EntityTemplateCache<Sim, SimCreationPayload> cache = EntityPool<Sim>.ConstructEntityTemplateCache())
                {
                    // Bit i marks request index i as handled; the final pass uses it to unregister
                    // command components. The field is sized to 100 up front.
                    DynamicLengthBitField commandBitField = new DynamicLengthBitField();
                    commandBitField.Initialize(100);

                    // Purge already queued constructions.
                    var queue = ConstructionQueueComponent.EmptyQueue.Index;
                    queue.InclusiveStart = 0;
                    queue.InclusiveEnd = ConstructionQueueComponent.kMaxSlots - 1;
                    var slotMap = EntityQueries.Index<ConstructionIDComponent, ConstructionQueueComponent>();
                    foreach (Entity<Sim> entity in slotMap.ForwardEqualsIter(queue))
                    {
                        ConstructionIDComponent idComponent = entity.Get<ConstructionIDComponent>();
                        // The loop runs backwards because RemoveAtSwap moves the last element into
                        // slot i, and a backwards pass never skips that moved element.
                        for (int i = mEnqueueConstructionRequests.Count; i-- > 0;)
                        {
                            EnqueueConstructionRequest request = mEnqueueConstructionRequests[i];
                            if (request.ConstructionID == idComponent.ConstructionID)
                            {
                                // The bit is indexed by the request's position at the time of the
                                // match, and swaps shift positions, so a bit may not point to the
                                // original command slot.
                                commandBitField.Set(i, true);
                                var constructorQueue = entity.Get<ConstructionQueueComponent>();
                                constructorQueue.Add(request);
                                ConstructionStartedComponent startComponent = ConstructionStartedComponent.Index.GetConstructionStartedComponent(request.Constructor);
                                // ConstructionStartedComponent is added only when the request's
                                // constructor has none, and it is added to the queue entity.
                                if (startComponent == null)
                                {
                                    entity.Add(new ConstructionStartedComponent());
                                }
                                mEnqueueConstructionRequests.RemoveAtSwap(i);
                            }
                        }
                    }

                    // Try assigning it to any undiscovered or unregistered placeholder entities.
                    queue.InclusiveStart = ConstructionQueueComponent.kMinFreeSlot;
                    queue.InclusiveEnd = ConstructionQueueComponent.kMaxFreeSlot;
                    var freeSlotMap = EntityQueries.Index<ConstructionQueueComponent>();
                    for (int i = mEnqueueConstructionRequests.Count; i-- > 0;)
                    {
                        EnqueueConstructionRequest request = mEnqueueConstructionRequests[i];
                        // The iterator is rebuilt for every request, and only the first free
                        // placeholder is used.
                        var iter = freeSlotMap.ForwardEqualsIter(queue);
                        if (iter.MoveNext())
                        {
                            Entity<Sim> placeHolder = iter.Current;
                            commandBitField.Set(i, true);

                            ConstructionIDComponent idComponent = placeHolder.GetOrCreate<ConstructionIDComponent>();
                            idComponent.ConstructionID = request.ConstructionID;

                            var constructorQueue = placeHolder.Get<ConstructionQueueComponent>();
                            constructorQueue.Add(request);
                            mEnqueueConstructionRequests.RemoveAtSwap(i);
                        }
                    }

                    // Create any new placeholders...
                    for (int i = mEnqueueConstructionRequests.Count; i-- > 0;)
                    {
                        EnqueueConstructionRequest request = mEnqueueConstructionRequests[i];
                        int existingActiveConstructions = ConstructionQueueComponent.Index.GetOrCreateComponent(request.Constructor).QueuedConstructsCount;
                        // A request is skipped only when both limits are reached: the slots above
                        // kMinFreeSlot and MaxSimultaneousBuilds.
                        if (existingActiveConstructions >= ConstructionQueueComponent.kMaxSlots - ConstructionQueueComponent.kMinFreeSlot &&
                            existingActiveConstructions >= mGameAttributes.MaxSimultaneousBuilds)
                        {
                            continue;
                        }
                        commandBitField.Set(i, true);

                        var template = cache.GetEntityTemplate();
                        // false marks the payload as not for immediate creation; the placeholder
                        // only carries queue state until it is built.
                        Entity<Sim> placeholder = template.ProvideCreationPayload(false).Entity;
                        var placeholderConstructor = placeholder.Get<MapConstructorComponent>();
                        placeholderConstructor.Blueprint = request.BlueprintToConstruct;
                        placeholderConstructor.CommanderEntity = request.Constructor.Get<SelectableComponent>().Owner;

                        ConstructionIDComponent idComponent = placeholder.GetOrCreate<ConstructionIDComponent>();
                        idComponent.ConstructionID = request.ConstructionID;

                        var placeholderQueue = placeholder.GetOrCreate<ConstructionQueueComponent>();
                        placeholderQueue.Add(request);

                        // The construction is placed relative to the constructor's position.
                        SimPositionComponent placeholderSimPosition = placeholder.Get<SimPositionComponent>().SetPosition(request.Constructor.Position + request.Position);
                        placeholder.Add(placeholderSimPosition);
                        var placeholderEntityInfo = placeholder.GetOrCreate<EntityInfoComponent>();
                        placeholderEntityInfo.Blueprint = request.BlueprintToConstruct;
                        placeholderEntityInfo.CommanderSlot = request.Constructor.Get<EntityInfoComponent>().CommanderSlot;

                        mEnqueueConstructionRequests.RemoveAtSwap(i);
                    }
                    
                    // Any still left over were queue capacity rejected.
                    mEnqueueConstructionRequests.Clear();

                    // Reset state of command request components which are now on their way to becoming constructions (or just have been processed).
                    queue.InclusiveStart = 0;
                    queue.InclusiveEnd = ConstructionCommandRequestComponent.kMaxSlots - 1;
                    var commandMap = EntityQueries.Index<ConstructionCommandRequestComponent>();
                    foreach (Entity<Sim> entity in commandMap.ForwardEqualsIter(queue))
                    {
                        var commandComponent = entity.Get<ConstructionCommandRequestComponent>();
                        int slot = commandComponent.CommandIndex;
                        // A command component is unregistered when its slot is invalid or its bit
                        // was set during this pass.
                        if (slot == ConstructionCommandRequestComponent.kInvalidSlot || commandBitField.Get(slot))
                        {
                            ConstructionCommandRequestComponent.DoUnregister(entity);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessConstructor(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            var constructionQueue = entity.Get<ConstructionQueueComponent>();
            // A constructor with an empty or missing queue loses its started marker, so it leaves
            // the constructor set.
            if (constructionQueue == null || constructionQueue.QueuedConstructsCount == 0)
            {
                ConstructionStartedComponent.DoUnregister(entity);
                return;
            }

            // processedConstructs starts true when a slot is still in range, which skips the
            // shrink-wrap for this pass.
            bool processedConstructs = constructionQueue.HasConstructionSlotInRange(constructionQueue.MinFreeSlotIndex);

            // here we process N number of construction requests
            for (int i = 0; i < ConstructionQueueComponent.kMaxProcessedConstructs; i++)
            {
                EnqueueConstructionRequest constructRequest;

                // terminate early if all slots up to CommandIndex (which refers to max construct request) have been completed
                if (processedConstructs == false && constructionQueue.HasConstructionProgressedToMaxSlot())
                {
                    // The queue is shrink-wrapped at most once per call, after its last slot has
                    // progressed.
                    ConstructionQueueComponent.Index.ShrinkWrapQueue(constructionQueue);
                    processedConstructs = true;
                }

                bool hasMoreEnqueued = constructionQueue.GetNext(out constructRequest);
                if (hasMoreEnqueued)
                {
                    IInventoryComponent<Sim> inventoryComponent = entity.Get<IInventoryComponent<Sim>>();
                    PlayerComponent owner = inventoryComponent.Owner.Get<PlayerComponent>();
                    // The cost depends on the owner's civilization.
                    int cost = mGameAttributes.BuildCost.Get(owner.Civilization);

                    // Metal already held is read before any transfer this iteration, so the
                    // gathering check below uses the amount from the start of the step.
                    int aqquiredCost = inventoryComponent.GetResourceQuantity(CarbonInventorySimSchema.ResourceMetal);

                    GetCostPayload payload = new GetCostPayload();
                    payload.EntityComponent = entity;
                    payload.Cost = cost;

                    ConstructionAttributes constructionAttributes = constructRequest.BlueprintToConstruct.ConstructionLegacy;
                    ConstructionState constructionState;
                    ConstructionStateComponent stateComponent = entity.Get<ConstructionStateComponent>();
                    if (stateComponent == null)
                    {
                        constructionState = ConstructionState.Requirements;
                    }
                    else
                    {
                        constructionState = stateComponent.State;
                    }

                    if (constructionState == ConstructionState.Requirements)
                    {
                        var requirementMap = constructRequest.BlueprintToConstruct.Requirements;
                        if (requirementMap.Count == 0)
                        {
                            // if there are no required materials, just proceed
                            constructionState = ConstructionState.GatheringResources;
                            payload.FillPercentage = 1;
                        }
                        else
                        {
                            mInventoryInvoiceScratchpad.Clear();
                            // Inventories qualify only when they have a PlayerComponent and are
                            // hidden to the map's visibility test.
                            InventoryUtilities.RequestInventoryGroups<Sim>(inventory =>
                                null != inventory.Get<PlayerComponent>()
                                && mRTSGameMap.TestVisibility(inventory) == PlayerState.Hidden,
                                requirementMap,
                                inventoryComponent.Owner,
                                x => mInventoryInvoiceScratchpad.Add(x));
                            foreach (var invoice in mInventoryInvoiceScratchpad)
                            {
                                InventoryUtilities.TransferResource<Sim>(invoice.Inventory, inventoryComponent, invoice.ResourceName, invoice.Quantity);
                            }
                            constructionState = ConstructionState.GatheringResources;
                            payload.FillPercentage = 1;
                        }
                    }

                    if (constructionState == ConstructionState.GatheringResources)
                    {
                        // cost payment will cause a SpriteUpdateEvent change in the payment progress bar
                        if (aqquiredCost >= 0 && (cost == 0 || (aqquiredCost / cost) == payload.FillPercentage))
                        {
                            constructionState = ConstructionState.CreatingEntity;
                        }
                        else
                        {
                            InventoryUtilities.TransferResource<Sim>(inventoryComponent, owner.Inventory, CarbonInventorySimSchema.ResourceMetal, payload.Cost);
                            if (cost > 0)
                            {
                                // The float cast avoids integer division; for example, 50 held
                                // against a cost of 200 gives 0.25.
                                payload.FillPercentage = (float) (inventoryComponent.GetResourceQuantity(CarbonInventorySimSchema.ResourceMetal)) / cost;
                            }
                            else
                            {
                                payload.Cost = cost;
                                payload.FillPercentage = 1;
                            }
                            SyncEvent<GetMaterialFillPercentageEvent>.Broadcast(payload);
                        }
                    }

                    if (constructionState == ConstructionState.CreatingEntity)
                    {
                        // actual creation of the material
                        InventoryUtilities.PurgeResource<Sim>(inventoryComponent, CarbonInventorySimSchema.ResourceMetal);

                        // This invokes a SpriteUpdateEvent event that triggers the entity creation sequence.
                        var entityToConstruct = entityProcess.ProvideEntity(new SimCreationPayload
                        {
                            ConstructionId = constructRequest.ConstructionID,
                            EntityType = SimEntityType.ConstructionGhost,
                            Provider = constructRequest.BlueprintToConstruct,
                            Owner = owner
                        });

                        entityToConstruct.Get<SimPositionComponent>().SetPosition(entityToConstruct.Get<SimPositionComponent>().Value);
                        entityToConstruct.Get<SimVelocityComponent>().Value = Vector3.Zero;
                        // The stage bridges run in order: Instantiated, then Created, then
                        // Initialized. Each stage builds on the one before.
                        entityProcess.BridgeEntityTransaction(entityProcess.Entities, entityToConstruct, new StageChangedPayload{Stage = EntityLifetimeStage.Instantiated});

                        var entityInfoComponent = entityToConstruct.Get<EntityInfoComponent>();
                        entityInfoComponent.Blueprint = constructRequest.BlueprintToConstruct;
                        entityInfoComponent.CommanderSlot = entity.Get<IEntityInfoComponent<Sim>>().CommanderSlot;

                        ConstructionEnqueuedEvent enqueued = ConstructionEnqueuedEvent.GetEvent(entityToConstruct);
                        EnqueueEvent(enqueued);

                        if (constructionAttributes.PerimeterSnap != PerimeterSnapType.DISABLED)
                        {
                            entityToConstruct.Add(new HexEdgeSnapComponent());
                        }

                        // The ground type and height offset are saved before the Created stage and
                        // reapplied afterwards when valid, so any change made by that stage is
                        // undone.
                        GroundPositionComponent groundPositionComponent = entityToConstruct.Get<GroundPositionComponent>();
                        GroundPositionComponent.Type isGround = GroundPositionComponent.Type.Invalid;
                        Fix64 heightOffset = Fix64.Zero;
                        if (groundPositionComponent != null)
                        {
                            isGround = groundPositionComponent.GroundPositionType;
                            heightOffset = groundPositionComponent.HeightOffset;
                        }

                        entityProcess.BridgeEntityTransaction(entityProcess.Entities, entityToConstruct, new StageChangedPayload{Stage = EntityLifetimeStage.Created});
                        if (isGround != GroundPositionComponent.Type.Invalid)
                        {
                            groundPositionComponent.GroundPositionType = isGround;
                            groundPositionComponent.HeightOffset = heightOffset;
                        }

                        entityProcess.BridgeEntityTransaction(entityProcess.Entities, entityToConstruct, new StageChangedPayload{Stage = EntityLifetimeStage.Initialized});

                        // The selection owner comes from the constructor's commander slot.
                        SetSelectionOwner owningCommander = SetSelectionOwner.GetEvent(entityToConstruct, entity.Get<EntityInfoComponent>().CommanderSlot);
                        EnqueueEvent(owningCommander);

                        // clean up the cache.
                        InventoryUtilities.PurgeResource<Sim>(inventoryComponent, CarbonInventorySimSchema.ResourceMetal);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Entity<Sim> CreateEntityToConstruct(Entity<Sim> commanderEntity, EntityBlueprint blueprint,
                                                        Vector3 constructPosition, ConstructionAttributes constructionAttributes,
                                                        Collection<InventoryInvoice<Sim>> invoices, Orientation2 orientation2, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var template = entityProcess.ConstructCreationPayload<SimTemplate, SimCreationPayload>();
            // true requests immediate creation, unlike the placeholder path in
            // ProcessEnqueueConstructionRequests.
            var payload = template.ProvideCreationPayload(true);
            Entity<Sim> entityToConstruct = payload.Entity;

            var construct = entityToConstruct.Add(new StartConstructionComponent());
            construct.Constructor = commanderEntity;
            // The invoices are copied, so the caller may reuse its collection afterwards.
            construct.ConstructionInvoice.CopyFrom(invoices);

            if (blueprint.GeneratedMaterials.Count > 0)
            {
                GeneratedMaterialComponent generatedMaterialComponent = entityToConstruct.Add(new GeneratedMaterialComponent());
                InventoryUtilities.CloneResourceMap<Sim>(blueprint.GeneratedMaterials, generatedMaterialComponent.GeneratedMaterials);
            }

            SimPositionComponent position;
            if (constructionAttributes.PerimeterSnap == PerimeterSnapType.DISABLED)
            {
                position = entityToConstruct.Add(new SimPositionComponent(constructPosition));
            }
            else
            {
                // Only perimeter-snapped structures take the given orientation.
                position = entityToConstruct.Add(new SimPositionComponent(constructPosition, orientation2));
            }

            if (constructionAttributes.RequiresGroundRaycast)
            {
                GroundPositionComponent.SetGround(entityToConstruct, mRTSGameMap, position.Value, true);
            }

            return entityToConstruct;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueConstructionRequestEventHandler(EnqueueConstructionRequestEvent ev)
        {
            // The handler only stores the request; all processing waits for DoProcess.
            mEnqueueConstructionRequests.Add(ev.Request);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service) => mRTSGameMap = service;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service) => mRTSGameMap = null;
    }
}
