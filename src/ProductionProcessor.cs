using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Runs the producers' queues. A production request (EnqueueProductionRequestEvent, posted by
    /// ProduceEntityAction) is paid from the payer's store and queued at the producer
    /// (ProductionHelper); each frame the first items of every queue, up to its production slots,
    /// advance by the frame's time at the producer's production rate. A finished item's entities
    /// wait the game's spawn delay and then appear at the producer's rally point, or at the
    /// producer when it has none; a finished item whose blueprint produces a tech completes the
    /// tech on the producer's (or its commander's) tech tree instead. Cancel requests (one item, CancelProductionItemRequestEvent, or a producer's
    /// every item, CancelAllProductionRequestEvent) refund the items and take them out.
    /// </summary>
    public sealed class ProductionProcessor : SimProcessorBase, IUse<GameAttributes>
    {
        /// <summary>
        /// Lets go of a produced entity waiting to be placed, for an item that is cancelled.
        /// </summary>
        public delegate void ReleaseSpawnPayloadDelegate(IEventBroadcaster eventBroadcaster, ProductionEntitySpawnPayload spawnPayload);

        private static readonly Name sProductionLabel = new Name("Production");

        private readonly EnqueueProductionRequest mRequest = new EnqueueProductionRequest();
        private readonly Collection<InventoryCostData> mCostsScratchpad = new Collection<InventoryCostData>();
        private readonly Dictionary<int, Real> mElapsedTimeScratchpad = new Dictionary<int, Real>();
        private readonly ReleaseSpawnPayloadDelegate mReleaseSpawnPayload = ReleaseSpawnPayload;
        private readonly System.Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessProducerDelegate;

        private GameAttributes mGameAttributes;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private Real mDeltaTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProductionProcessor()
        {
            InventoryInvoice<Sim>.InitializePool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProductionProcessor()
            : base(SimProfilerCategory.Units, nameof(ProductionProcessor))
        {
            mProcessProducerDelegate = ProcessProducer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            ProductionComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            ProductionQueue.InitializePool();
            mEntityProcess = entityProcess;
            mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;

            entityProcess.AddHandler<EnqueueProductionRequestEvent>(OnEnqueueProductionRequest);
            entityProcess.AddHandler<CancelProductionItemRequestEvent>(OnCancelProductionItemRequest);
            entityProcess.AddHandler<CancelAllProductionRequestEvent>(OnCancelAllProductionRequest);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<EnqueueProductionRequestEvent>(OnEnqueueProductionRequest);
            entityProcess.RemoveHandler<CancelProductionItemRequestEvent>(OnCancelProductionItemRequest);
            entityProcess.RemoveHandler<CancelAllProductionRequestEvent>(OnCancelAllProductionRequest);
            ProductionQueue.ShutdownPool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            entityProcess.EntitySystem.Query().HasAll<ProductionComponent>().Do(mProcessProducerDelegate, entityProcess, consistencyRecord);
        }

        /// <summary>
        /// The request's producer and payer, the blueprint's costs: the helper queues the item at
        /// the producer if it has room and the payer can pay, and nothing otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEnqueueProductionRequest(EnqueueProductionRequestEvent ev)
        {
            if (!ev.LeadProducer.TryGetComponent(out ProductionComponent _) || ev.BlueprintToProduce == null)
            {
                return;
            }

            mRequest.Reset();
            mRequest.ProducerCandidates.Add(ev.LeadProducer);
            mRequest.PayerEntity = ev.PayerEntity;
            mRequest.BlueprintToProduce = ev.BlueprintToProduce;
            mRequest.AmountToProduce = ev.AmountToProduce;
            mRequest.ActionTable = ev.ActionTable;

            mCostsScratchpad.Clear();
            InventoryCostCollection costs = ev.BlueprintToProduce.GetElement<ProductionAttributes>()?.InventoryCosts;
            if (costs != null)
            {
                foreach (InventoryCost cost in costs)
                {
                    mCostsScratchpad.Add(new InventoryCostData(cost));
                }
            }

            ProductionHelper.AddItemToBestProducer(mRequest, mGameAttributes, mCostsScratchpad, mEntityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCancelProductionItemRequest(CancelProductionItemRequestEvent ev)
        {
            ProductionHelper.TryCancelProductionItem(ev.Producer, ev.ItemID, ev.Tag, mEntityProcess, mReleaseSpawnPayload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCancelAllProductionRequest(CancelAllProductionRequestEvent ev)
        {
            ProductionHelper.CancelAllItemsForEntity(ev.Producer, mEntityProcess, mReleaseSpawnPayload);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessProducer(Entity<Sim> producer, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            ProductionComponent productionComponent = producer.GetComponent<ProductionComponent>();
            Real productionRate = productionComponent.Attributes != null ? productionComponent.Attributes.ProductionRate : Real.One;
            for (int i = 0; i < productionComponent.MaximumQueues; ++i)
            {
                ProcessQueue(producer, productionComponent, productionComponent.GetQueue(i), productionRate, entityProcess);
            }
            consistencyRecord.AddElement(sProductionLabel, productionComponent.GetChecksum());
        }

        /// <summary>
        /// Items enter the free production slots in queue order, advance, and once done and
        /// placed leave the queue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessQueue(Entity<Sim> producer, ProductionComponent productionComponent, ProductionQueue queue, Real productionRate, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            for (int i = 0; i < queue.ProductionQueueCollection.Count && queue.ProductionSlots.Count < queue.ActiveSlots; ++i)
            {
                ProductionItem waiting = queue.ProductionQueueCollection[i];
                if (queue.ProductionSlots.Contains(waiting))
                {
                    continue;
                }
                queue.ProductionSlots.Add(waiting);
                entityProcess.Post(ProductionStartedEvent<Sim>.GetEvent(waiting.Blueprint, waiting.ItemID, queue.ProductionSlots.Count - 1, producer, Real.FromRawValue(waiting.ProductionAmount), queue.QueueTag));
            }

            if (queue.ProductionSlots.Count == 0)
            {
                return;
            }

            mElapsedTimeScratchpad.Clear();
            for (int i = 0; i < queue.ProductionSlots.Count; ++i)
            {
                ProductionItem item = queue.ProductionSlots[i];
                if (!item.IsComplete)
                {
                    item.CurrentProductionTicks += (mDeltaTime * productionRate).RawValue;
                    if (item.IsComplete)
                    {
                        FinishItem(producer, queue, item, entityProcess);
                    }
                }
                mElapsedTimeScratchpad[item.ItemID] = Real.FromRawValue(System.Math.Min(item.CurrentProductionTicks, item.ProductionAmount));
            }
            entityProcess.Post(ProductionProgressUpdatedEvent.GetEvent(producer, queue.QueueTag, mElapsedTimeScratchpad));

            for (int i = queue.ProductionSlots.Count - 1; i >= 0; --i)
            {
                ProductionItem item = queue.ProductionSlots[i];
                if (!item.IsComplete)
                {
                    continue;
                }

                PlaceWaitingEntities(producer, productionComponent, item, entityProcess);
                if (item.SpawnPayloads.Count == 0)
                {
                    productionComponent.RemoveItem(item);
                    item.ReleaseForSpawning?.Invoke(item.Invoices, producer, entityProcess);
                    item.Release();
                }
            }
        }

        /// <summary>
        /// A finished item is told; its blueprint's tech goes to the producer (or its commander),
        /// or its entities start waiting to be placed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FinishItem(Entity<Sim> producer, ProductionQueue queue, ProductionItem item, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.Post(ProductionFinishedEvent<Sim>.GetEvent(item.ItemID, item.Blueprint, producer, item.QueueTag));
            ProductionHelper.TryTriggerProductionEvent(ProductionLoadoutAttributes.ProductionEventID.ItemProduced, producer.GetComponent<ProductionComponent>().Attributes, producer, entityProcess);

            ProduceTechAttributes produceTech = item.Blueprint.GetElement<ProduceTechAttributes>();
            if (produceTech != null)
            {
                Entity<Sim> techOwner = produceTech.UseCommanderTechTree ? CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer) : producer;
                TechAttributes tech = produceTech.TechToProduce;
                if (techOwner.IsValid && tech != null)
                {
                    // The tech tree processor completes it on the owner's tree; it is researched once,
                    // and producing it again changes nothing.
                    entityProcess.Post(ModifyTechEvent<Sim>.GetEvent(techOwner, tech, ModificationOperation.Add));
                }
                return;
            }

            for (int i = 0; i < item.Amount; ++i)
            {
                item.SpawnPayloads.Add(new ProductionEntitySpawnPayload
                {
                    ProducedEntity = Entity<Sim>.None,
                    Producer = producer,
                    Blueprint = item.Blueprint,
                    DeployAction = queue.ProductionQueueAttributeReference.OnDeployAction?.Resolved,
                    WaitingTime = mGameAttributes != null ? mGameAttributes.ProductionSpawnDelay : Real.Zero,
                    ElapsedTime = Real.Zero,
                });
            }
        }

        /// <summary>
        /// Entities whose spawn delay is over are made for the producer's commander at the rally
        /// point (or the producer), run the queue's deploy action and are told as produced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PlaceWaitingEntities(Entity<Sim> producer, ProductionComponent productionComponent, ProductionItem item, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            for (int i = 0; i < item.SpawnPayloads.Count; ++i)
            {
                ProductionEntitySpawnPayload payload = item.SpawnPayloads[i];
                if (!payload.Tick(mDeltaTime))
                {
                    continue;
                }

                Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer);
                Vector3 position = productionComponent.RallyPoint != Target<Sim>.None && productionComponent.RallyPoint.TargetIsValid
                    ? productionComponent.RallyPoint.TargetPosition
                    : PositionComponent.GetPosition3(producer);
                payload.ProducedEntity = entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = payload.Blueprint.Name,
                    Blueprint = payload.Blueprint,
                    LifetimeStage = EntityLifetimeStage.Completed,
                    CreationPayload = new SimCreationPayload
                    {
                        CommanderEntity = commander,
                        ParentEntity = commander,
                        HasPosition = true,
                        Position = position,
                        HasOrientation = true,
                        Orientation = OrientationComponent.GetOrientation2(producer),
                    },
                });

                ActionBase deployAction = payload.DeployAction?.Action;
                if (deployAction != null)
                {
                    entityProcess.Post(EnqueueActionEvent.GetEvent(deployAction, payload.ProducedEntity, commander, payload.ProducedEntity, ActionCollectionCompletionEventType.None, Target<Sim>.None));
                }
                entityProcess.Post(EntityProducedEvent.GetEvent(payload.Blueprint, producer, payload.ProducedEntity));

                item.SpawnPayloads.RemoveAt(i--);
            }
        }

        /// <summary>
        /// A finished item's entities are out: what was paid for it is spent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseItemForSpawning(Collection<InventoryInvoice<Sim>> invoices, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            InventoryInvoice<Sim>.Release(invoices);
        }

        /// <summary>
        /// A finished item queued over the queue's batch cap gets what was paid for it back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseItemForSpawning_RefundAll(Collection<InventoryInvoice<Sim>> invoices, Entity<Sim> owner, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            GameAttributes.RefundInvoices(invoices);
            InventoryInvoice<Sim>.Release(invoices);
        }

        /// <summary>
        /// An entity of a cancelled item that was already made is despawned; one still waiting
        /// is just dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReleaseSpawnPayload(IEventBroadcaster eventBroadcaster, ProductionEntitySpawnPayload spawnPayload)
        {
            if (spawnPayload.ProducedEntity.IsValid && eventBroadcaster is EntityProcess<Sim, SimCreationPayload> entityProcess)
            {
                entityProcess.DespawnEntity(spawnPayload.ProducedEntity);
            }
            spawnPayload.Reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;
    }
}
