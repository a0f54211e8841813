namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Events.Systems;
    using Carbon.Core.Events;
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
        private static int sUsers;
        private readonly Collection<InventoryInvoice<Sim>> mInventoryInvoiceScratchpad = new Collection<InventoryInvoice<Sim>>();
        private readonly Collection<EnqueueConstructionRequest> mEnqueueConstructionRequests = new Collection<EnqueueConstructionRequest>();
        private static readonly InventoryCostCollection sNoCosts = new InventoryCostCollection();
        private readonly Collection<Entity<Sim>> mConstructorsScratchpad = new Collection<Entity<Sim>>();
        private readonly Collection<InventoryCostData> mCostsScratchpad = new Collection<InventoryCostData>();
        private GameAttributes mGameAttributes;
        private RTSGameMap mRTSGameMap;
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessConstructorDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ConstructionQueueProcessor()
        {
            sConstructorLabel = nameof(ConstructionQueueProcessor) + ".constructors";
        }

        /// <summary>
        /// Creates the processor.
        /// </summary>
        public ConstructionQueueProcessor()
            : base(SimProfilerCategory.Construction, nameof(ConstructionQueueProcessor))
        {
            // The delegate is cached once so that ExecuteAll does not allocate a new one every
            // tick.
            mProcessConstructorDelegate = ProcessConstructor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);
            ConstructionQueueComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            ConstructionIDComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            ConstructionStateComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // The construction IDs come from the helper's generator, made by the first simulation
            // of the process to initialize and ended by the last to shut down.
            if (sUsers++ == 0)
            {
                ConstructionHelper.Initialize();
            }

            // Requests only collect here; they are processed at the start of the next DoProcess.
            entityProcess.AddHandler<EnqueueConstructionRequestEvent>(EnqueueConstructionRequestEventHandler);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnShutdown(entityProcess);
            entityProcess.RemoveHandler<EnqueueConstructionRequestEvent>(EnqueueConstructionRequestEventHandler);
            mEnqueueConstructionRequests.Clear();

            if (--sUsers == 0)
            {
                ConstructionHelper.Shutdown();
            }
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

            var constructorsSet = mConstructorsScratchpad;
            constructorsSet.Clear();
            foreach (Entity<Sim> constructor in entityProcess.EntitySystem.Query().HasAll<ConstructionQueueComponent>().HasAll<ConstructorComponent>())
            {
                constructorsSet.Add(constructor);
            }
            consistencyRecord.AddElement(sConstructorLabel, constructorsSet.Count);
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
                {
                    // Purge already queued constructions.
                    var slotMap = entityProcess.EntitySystem.Query().HasAll<ConstructionIDComponent>().HasAll<UnderConstructionComponent>().ToArray();
                    foreach (Entity<Sim> entity in slotMap)
                    {
                        ConstructionIDComponent idComponent = entity.Get<ConstructionIDComponent>();
                        // The loop runs backwards because RemoveAtSwap moves the last element into
                        // slot i, and a backwards pass never skips that moved element.
                        for (int i = mEnqueueConstructionRequests.Count; i-- > 0;)
                        {
                            EnqueueConstructionRequest request = mEnqueueConstructionRequests[i];
                            if (request.ConstructionID == idComponent.ConstructionID)
                            {
                                // The site stands already: its constructor queues it (once) and
                                // is asked to start its next queued site.
                                if (request.Constructor.TryGetComponent(out ConstructorComponent constructorQueue)
                                    && !constructorQueue.ConstructionIDToQueuedEntity.ContainsKey(request.ConstructionID)
                                    && constructorQueue.CurrentEntityToConstruct != entity)
                                {
                                    constructorQueue.EntityToConstructQueue.Add(entity);
                                    constructorQueue.ConstructionIDToQueuedEntity[request.ConstructionID] = entity;
                                    entityProcess.Post(StartNextQueuedConstructionRequestEvent.GetEvent(request.Constructor, null));
                                }
                                mEnqueueConstructionRequests.RemoveAtSwap(i);
                            }
                        }
                    }

                    // Try assigning it to any undiscovered or unregistered placeholder entities.
                    for (int i = mEnqueueConstructionRequests.Count; i-- > 0;)
                    {
                        EnqueueConstructionRequest request = mEnqueueConstructionRequests[i];
                        // A constructor that holds a queue of requests already takes the request
                        // into it, while it has free slots and is below MaxSimultaneousBuilds.
                        Entity<Sim> placeHolder = request.Constructor;
                        if (placeHolder.Has<ConstructionQueueComponent>()
                            && placeHolder.Get<ConstructionQueueComponent>().QueuedConstructsCount < ConstructionQueueComponent.kMaxSlots - ConstructionQueueComponent.kMinFreeSlot
                            && GetActiveConstructionsCount(placeHolder) < mGameAttributes.MaxSimultaneousBuilds)
                        {
                            var constructorQueue = placeHolder.Get<ConstructionQueueComponent>();
                            constructorQueue.Add(request);
                            mEnqueueConstructionRequests.RemoveAtSwap(i);
                        }
                    }

                    // Create any new placeholders...
                    for (int i = mEnqueueConstructionRequests.Count; i-- > 0;)
                    {
                        EnqueueConstructionRequest request = mEnqueueConstructionRequests[i];
                        // The constructions a constructor has queued or under way, and the requests
                        // it holds.
                        int existingActiveConstructions = GetActiveConstructionsCount(request.Constructor);
                        // A request is skipped when either limit is reached: the slots above
                        // kMinFreeSlot and MaxSimultaneousBuilds.
                        if (existingActiveConstructions >= ConstructionQueueComponent.kMaxSlots - ConstructionQueueComponent.kMinFreeSlot ||
                            existingActiveConstructions >= mGameAttributes.MaxSimultaneousBuilds)
                        {
                            continue;
                        }
                        // Only a constructor takes a request.
                        if (!request.Constructor.Has<ConstructorComponent>())
                        {
                            continue;
                        }

                        Entity<Sim> placeholder = request.Constructor;
                        var placeholderQueue = placeholder.Get<ConstructionQueueComponent>() ?? placeholder.Add(ConstructionQueueComponent.Reserve());
                        placeholderQueue.Add(request);

                        mEnqueueConstructionRequests.RemoveAtSwap(i);
                    }
                    
                    // Any still left over were queue capacity rejected.
                    mEnqueueConstructionRequests.Clear();
                }
            }
        }

        /// <summary>
        /// The constructions the constructor has queued or under way, and the requests its queue
        /// holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetActiveConstructionsCount(Entity<Sim> constructor)
        {
            int count = 0;
            if (constructor.TryGetComponent(out ConstructorComponent constructorComponent))
            {
                count += constructorComponent.EntityToConstructQueue.Count;
                count += constructorComponent.CurrentEntityToConstruct.IsValid ? 1 : 0;
            }
            if (constructor.TryGetComponent(out ConstructionQueueComponent constructionQueue))
            {
                count += constructionQueue.QueuedConstructsCount;
            }
            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessConstructor(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            var constructionQueue = entity.Get<ConstructionQueueComponent>();
            // A constructor with an empty or missing queue loses its started marker, so it leaves
            // the constructor set.
            if (constructionQueue == null || constructionQueue.QueuedConstructsCount == 0)
            {
                if (constructionQueue != null)
                {
                    entity.RemoveComponent<ConstructionQueueComponent>();
                    constructionQueue.Release();
                }
                return;
            }

            ConstructorComponent constructorComponent = entity.GetComponent<ConstructorComponent>();

            // here we process N number of construction requests
            for (int i = 0; i < ConstructionQueueComponent.kMaxProcessedConstructs; i++)
            {
                EnqueueConstructionRequest constructRequest;

                bool hasMoreEnqueued = constructionQueue.GetNext(out constructRequest);
                if (hasMoreEnqueued)
                {
                    // The constructor's commander pays for the construction from its store.
                    Entity<Sim> owner = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);

                    GetCostPayload payload = new GetCostPayload();
                    payload.EntityComponent = entity;

                    ConstructionAttributes constructionAttributes = constructRequest.BlueprintToConstruct?.GetElement<ConstructionAttributes>();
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

                    var requirementMap = constructionAttributes?.InventoryCosts ?? sNoCosts;
                    int cost = 0;
                    mCostsScratchpad.Clear();
                    foreach (InventoryCost inventoryCost in requirementMap)
                    {
                        mCostsScratchpad.Add(new InventoryCostData(inventoryCost));
                        cost += mCostsScratchpad[mCostsScratchpad.Count - 1].Amount;
                    }

                    if (constructionState == ConstructionState.Requirements)
                    {
                        // A blueprint that is not constructed, or a place that is not buildable
                        // for it (off the map, on cells walkers cannot enter or where a building
                        // stands), is refused and nothing is paid.
                        Vector2 position = new Vector2(constructRequest.Position.X, constructRequest.Position.Z);
                        if (constructionAttributes == null
                            || !ConstructionHelper.ValidateConstruction(entity, position, constructRequest.BlueprintToConstruct, mRTSGameMap))
                        {
                            continue;
                        }

                        if (requirementMap.Count == 0)
                        {
                            // if there are no required materials, just proceed
                            constructionState = ConstructionState.GatheringResources;
                            payload.FillPercentage = 1;
                        }
                        else
                        {
                            constructionState = ConstructionState.GatheringResources;
                        }
                    }

                    mInventoryInvoiceScratchpad.Clear();
                    if (constructionState == ConstructionState.GatheringResources)
                    {
                        // The costs are taken from the payers' stores at once, when they hold
                        // them all; until then nothing is taken and the request waits at the head
                        // of the constructor's queue, gathering, and is tried again each frame.
                        if (mGameAttributes.EnqueueProductionInvoices(entity, mCostsScratchpad, mInventoryInvoiceScratchpad) == ProductionEnqueueResult.Success)
                        {
                            constructionState = ConstructionState.CreatingEntity;
                            payload.FillPercentage = 1;
                        }
                        else
                        {
                            if (stateComponent == null)
                            {
                                stateComponent = entity.Add(ConstructionStateComponent.Reserve());
                            }
                            stateComponent.State = constructionState;
                            constructionQueue.PutBack(constructRequest);

                            // cost payment will cause a change in the payment progress bar: the
                            // share of the costs the payers' stores hold.
                            payload.Cost = cost;
                            payload.FillPercentage = 0;
                            if (cost > 0)
                            {
                                // The float cast avoids integer division; for example, 50 held
                                // against a cost of 200 gives 0.25.
                                payload.FillPercentage = (float) GetHeldCost(entity, owner) / cost;
                            }
                            entityProcess.Post(GetMaterialFillPercentageEvent.GetEvent(payload));
                            break;
                        }
                    }

                    if (constructionState == ConstructionState.CreatingEntity)
                    {
                        // The request is paid: the constructor's next one starts from its
                        // requirements.
                        if (stateComponent != null)
                        {
                            entity.RemoveComponent<ConstructionStateComponent>();
                            stateComponent.Release();
                        }
                        payload.Cost = cost;
                        entityProcess.Post(GetMaterialFillPercentageEvent.GetEvent(payload));

                        // actual creation of the material
                        var entityToConstruct = CreateEntityToConstruct(entity, constructRequest.BlueprintToConstruct, constructRequest.Position,
                            constructionAttributes, mInventoryInvoiceScratchpad, OrientationComponent.GetOrientation2(entity), entityProcess);

                        ConstructionIDComponent idComponent = ConstructionIDComponent.Reserve();
                        idComponent.ConstructionID = constructRequest.ConstructionID;
                        entityToConstruct.AttachComponent(idComponent);

                        // The site is queued on its constructor, keyed by its construction ID.
                        constructorComponent.EntityToConstructQueue.Add(entityToConstruct);
                        constructorComponent.ConstructionIDToQueuedEntity[constructRequest.ConstructionID] = entityToConstruct;

                        ConstructionEnqueuedEvent enqueued = ConstructionEnqueuedEvent.GetEvent(entityToConstruct);
                        entityProcess.Post(enqueued);

                        // The constructor starts it unless it is building another.
                        entityProcess.Post(StartNextQueuedConstructionRequestEvent.GetEvent(entity, null));

                        // clean up the cache.
                        mInventoryInvoiceScratchpad.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// How much of the costs in the scratchpad the payers' stores hold (the commander's for a
        /// commander cost, the constructor's own for an entity cost), each cost counted up to its
        /// amount.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetHeldCost(Entity<Sim> constructor, Entity<Sim> commander)
        {
            int held = 0;
            for (int i = 0; i < mCostsScratchpad.Count; ++i)
            {
                InventoryCostData costData = mCostsScratchpad[i];
                Inventory inventory = StoreHelper<Sim>.GetInventoryForEntity(costData.Recipient == CostRecipient.Commander ? commander : constructor, costData.Inventory);
                if (inventory != null)
                {
                    held += System.Math.Min((int)inventory.CurrentAmount, costData.Amount);
                }
            }
            return held;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Entity<Sim> CreateEntityToConstruct(Entity<Sim> commanderEntity, EntityBlueprint blueprint,
                                                        Vector3 constructPosition, ConstructionAttributes constructionAttributes,
                                                        Collection<InventoryInvoice<Sim>> invoices, Orientation2 orientation2, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The site is made and initialized at once in the ghost stage (Instantiation), unlike
            // the requests that wait on their constructors in
            // ProcessEnqueueConstructionRequests.
            // The selection owner comes from the constructor's commander slot.
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(commanderEntity);
            var creationPayload = new SimCreationPayload
            {
                CommanderEntity = commander,
                ParentEntity = commander,
                HasPosition = true,
                Position = constructPosition,
            };
            creationPayload.HasOrientation = true;
            if (constructionAttributes.PerimeterSnap == PerimeterSnapType.DISABLED)
            {
                creationPayload.Orientation = Orientation2.LocalForward;
            }
            else
            {
                // Only perimeter-snapped structures take the given orientation.
                creationPayload.Orientation = orientation2;
            }

            Entity<Sim> entityToConstruct = entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = blueprint.Name,
                Blueprint = blueprint,
                LifetimeStage = ConstructionHelper.kGhostStage,
                CreationPayload = creationPayload,
            });

            // The site is under construction from the start, with what was paid for it.
            // The invoices are copied, so the caller may reuse its collection afterwards.
            var construct = UnderConstructionComponent.Reserve(constructionAttributes, invoices);
            entityToConstruct.AttachComponent(construct);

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
