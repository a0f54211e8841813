/*
 * Static production routines for the simulation: picking a producer for an order, paying for and
 * queueing batches under per-blueprint and per-tag limits, cancelling items with refunds, and
 * firing the action triggers tied to production events. An order enters through
 * AddItemToBestProducer, which dry-runs payment for each candidate and hands the chosen producer
 * to AddItemToProduction. That method alternates between paying invoices and placing batches until
 * inventory or the batch limit runs out. Cancelling goes from CancelAllItemsForEntity or
 * TryCancelProductionItem through CancelItemHelper to RefundAndReleaseItem. The buying path shares
 * one static invoice scratchpad.
 */
using Carbon.Simulation.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public static class ProductionHelper
    {
        /// <summary>
        /// Shared by every call on the buying path: HasEnoughInventory fills it and cancels it,
        /// EnqueueProductionInvoices fills it, and AddItemToProduction clears it once the batches
        /// own the invoices. It holds invoices only between those fill and clear steps.
        /// </summary>
        private static readonly Collection<InventoryInvoice<Sim>> sInvoiceScratchpad = new Collection<InventoryInvoice<Sim>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddItemToBestProducer(EnqueueProductionRequest request, GameAttributes gameAttributes, Collection<InventoryCostData> costsScratchPad, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Picks, among the candidates with queue room and affordable costs, the one whose
            // commander has the smallest population. The comparison is strict, so ties keep the
            // earliest candidate: populations 4, 2, 2 select index 1. Starting at int.MaxValue
            // lets the first passing candidate replace it unless that candidate's population is
            // int.MaxValue.
            var minPopulation = int.MaxValue;
            var minimumPopulationEntity = -1;

            for(var i = 0; i < request.ProducerCandidates.Count; ++i)
            {
                var producer = request.ProducerCandidates[i];
                var productionComponent = producer.GetComponent<ProductionComponent>();

                // Queue room is checked on the blueprint's QueueTag, and candidates with no
                // capacity for that tag are skipped.
                if(HasEnoughQueueRoom(productionComponent, request.BlueprintToProduce.GetElement<ProductionAttributes>().QueueTag) != ProductionEnqueueResult.Success)
                    continue;

                // This is a dry run of the payment: invoices are borrowed and, on success,
                // cancelled again, so nothing is spent while choosing. The payer and the costs are
                // the same for each candidate.
                var hasEnoughInventory = HasEnoughInventory(gameAttributes, request.PayerEntity, costsScratchPad, sInvoiceScratchpad);
                if(hasEnoughInventory != ProductionEnqueueResult.Success)
                    continue;

                var population = GetPopulationForEntity(producer);

                if(population >= minPopulation)
                    continue;

                minPopulation = population;
                minimumPopulationEntity = i;
            }

            // A value of -1 means no candidate passed both checks, and the order is dropped
            // without any event.
            if(minimumPopulationEntity == -1)
                return;

            var selectedProducer = request.ProducerCandidates[minimumPopulationEntity];
            var selectedProductionComponent = selectedProducer.GetComponent<ProductionComponent>();

            AddItemToProduction(request, selectedProducer, selectedProductionComponent, gameAttributes, costsScratchPad, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddItemToProduction(EnqueueProductionRequest request, Entity<Sim> producer, ProductionComponent productionComponent, GameAttributes gameAttributes, Collection<InventoryCostData> costsScratchPad, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Pays for and queues batches of the request on one chosen producer, repeating until
            // the payer cannot pay or the blueprint's batch limit is used up.
            var productionAttributes = request.BlueprintToProduce.GetElement<ProductionAttributes>();

            var queueTag = productionAttributes.QueueTag;
            var maximumBatches = productionAttributes.MaximumBatches;

            // A MaximumBatches of zero or below means no limit, so only inventory ends the loop.
            // Otherwise the per-tag queueing runs first, and the count it accepted comes off the
            // limit, floored at zero. For example, a limit of 5 with 2 accepted leaves 3, while a
            // limit of 2 with 3 accepted leaves 0 and skips the loop.
            if(maximumBatches <= 0)
                maximumBatches = int.MaxValue;
            else
                maximumBatches = System.Math.Max(maximumBatches - ProductionHelper.AddBlueprintToProductionQueue(producer, request.AmountToProduce, request.BlueprintToProduce, sInvoiceScratchpad, queueTag, productionComponent, request.ActionTable, entityProcess), 0);

            var canEnqueue = true;

            // Each pass pays once for the costs in costsScratchPad and queues up to
            // AmountToProduce batches. Tracing a limit of 3 with AmountToProduce 2: the first pass
            // queues 2 and leaves 1, and the second queues 1 and leaves 0, which ends the loop.
            while(canEnqueue && maximumBatches > 0)
            {
                // Fills sInvoiceScratchpad with the paid invoices. NotEnoughInventory stops the
                // loop, and any other non-success result is reported through DebugFlowControl and
                // also stops it.
                var enqueueResult = gameAttributes.EnqueueProductionInvoices(request.PayerEntity, costsScratchPad, sInvoiceScratchpad);
                switch(enqueueResult)
                {
                    case ProductionEnqueueResult.Success:
                        // Batches queued here use ProductionProcessor.ReleaseItemForSpawning,
                        // while the per-tag path uses the refund-all variant, which also receives
                        // the owner.
                        productionComponent.AddToCurrentProducing(queueTag, request.BlueprintToProduce, System.Math.Min(request.AmountToProduce, maximumBatches), (Collection<InventoryInvoice<Sim>> r, Entity<Sim> owner, EntityProcess<Sim, SimCreationPayload> w) => ProductionProcessor.ReleaseItemForSpawning(r, w));
                        // The paid invoices go to the queued batches, which refund them if they
                        // are cancelled, and the batches count against the limit.
                        productionComponent.AddInvoices(queueTag, request.BlueprintToProduce, System.Math.Min(request.AmountToProduce, maximumBatches), sInvoiceScratchpad);
                        sInvoiceScratchpad.Clear();
                        // The item's addition to the queue is told (the tech tree processor locks a
                        // tech it produces).
                        var queuedItems = productionComponent.Producing(queueTag);
                        // The item just added is taken as the last one in the tag's list, so this
                        // depends on AddToCurrentProducing appending to that list.
                        entityProcess.Post(EntityAddToProductionQueueEvent.GetEvent(ProductionEnqueueResult.Success, queuedItems[queuedItems.Count - 1].ItemID, request.BlueprintToProduce, producer, queueTag));
                        // Uses the same Min as the two calls above, so the limit drops by exactly
                        // the number of batches queued.
                        maximumBatches -= System.Math.Min(request.AmountToProduce, maximumBatches);

                        // The per-tag queueing runs again after each paid pass and is expected to
                        // accept nothing at this point.
                        if(ProductionHelper.AddBlueprintToProductionQueue(producer, request.AmountToProduce, request.BlueprintToProduce, sInvoiceScratchpad, queueTag, productionComponent, request.ActionTable, entityProcess) != 0)
                            throw new System.Exception("This should never happen because we are validazing if the producer can produce the item before this method");
                        break;

                    case ProductionEnqueueResult.NotEnoughInventory:
                        canEnqueue = false;
                        break;

                    default:
                        DebugFlowControl.Throw("Should never hit this, Enqueue production item had unexpected result {0}", enqueueResult);
                        canEnqueue = false;
                        break;
                }
            }

            // The queue-changed event and the ProductionBegin trigger are posted only for requests
            // that carry an action table, and only once per call rather than once per batch.
            if(request.ActionTable != null)
            {
                entityProcess.Post(FacilityProductionQueueChangedEvent.GetEvent((int)FacilityProductionQueueChangedEvent.ActionID.ItemQueued, producer, queueTag, null));
                TryTriggerProductionEventFromProductionActionTable(ProductionLoadoutAttributes.ProductionEventID.ProductionBegin, request.ActionTable, producer, entityProcess);
            }
        }

        /// <summary>
        /// Returns how many items the per-tag batch cap accepted. If MaximumBatchesTag is 0 there
        /// is no cap, and nothing is queued here, so the return is 0. If the cap is 0, the return
        /// is 0 and MaximumBatchReachedEvent is sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int AddBlueprintToProductionQueue(Entity<Sim> producer, int amountToProduce, EntityBlueprint blueprintToProduce, Collection<InventoryInvoice<Sim>> originalInvoices, Tag queueTag, ProductionComponent productionComponent, EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> actionTable, IEventBroadcaster eventBroadcaster)
        {
            var maxBatchesTag = blueprintToProduce.GetElement<ProductionAttributes>().MaximumBatchesTag;

            if(maxBatchesTag == 0)
                return 0;

            // This is the component's batch limit for this queue and tag.
            var maximumBatches = productionComponent.MaximumBatches(queueTag, maxBatchesTag);
            int returnValue;

            if(maximumBatches != 0)
            {
                // Takes as many batches as the limit allows: a limit of 3 gives 3 for an order of
                // 5, and 2 for an order of 2.
                var batchesThatCanBeProduced = System.Math.Min(maximumBatches, amountToProduce);

                productionComponent.AddToCurrentProducing(queueTag, blueprintToProduce, batchesThatCanBeProduced, (Collection<InventoryInvoice<Sim>> r, Entity<Sim> owner, EntityProcess<Sim, SimCreationPayload> w) => ProductionProcessor.ReleaseItemForSpawning_RefundAll(r, owner, w));

                // The list only carries the invoices over to the batches. The finally block empties
                // it even if queueing throws.
                var invoices = new Collection<InventoryInvoice<Sim>>();

                try
                {
                    if(batchesThatCanBeProduced != amountToProduce)
                    {
                        // Only part of the order fits, so GetInvoicesFromLastCoupleInvoices
                        // collects invoices for just those batches into the local list, and
                        // MaximumBatchReachedEvent reports the rest: with a limit of 3 and an
                        // order of 5, it reports 2.
                        GameAttributes.GetInvoicesFromLastCoupleInvoices(batchesThatCanBeProduced, originalInvoices, invoices);
                        returnValue = batchesThatCanBeProduced;

                        if(actionTable != null)
                            eventBroadcaster.Post(MaximumBatchReachedEvent.GetEvent(producer, queueTag, amountToProduce - batchesThatCanBeProduced));
                    }
                    else
                    {
                        GameAttributes.GetInvoicesFromLastCoupleInvoices(amountToProduce, originalInvoices, invoices);
                        returnValue = amountToProduce;
                    }

                    if(actionTable != null)
                        TryTriggerProductionEventFromProductionActionTable(ProductionLoadoutAttributes.ProductionEventID.OnMaxBatchesReached, actionTable, producer, eventBroadcaster);

                    // The invoices go to the same batch count that was added to the queue above.
                    productionComponent.AddInvoices(queueTag, blueprintToProduce, batchesThatCanBeProduced, invoices);
                }
                finally
                {
                    invoices.Clear();
                }
            }
            else
            {
                // A limit of 0 accepts nothing, and the whole amount is reported as over the
                // limit.
                returnValue = 0;

                if(actionTable != null)
                    eventBroadcaster.Post(MaximumBatchReachedEvent.GetEvent(producer, queueTag, amountToProduce));
            }

            return returnValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CancelAllItemsForEntity(Entity<Sim> producer, EntityProcess<Sim, SimCreationPayload> entityProcess, ProductionProcessor.ReleaseSpawnPayloadDelegate releaseSpawnPayload)
        {
            // Entities without a ProductionComponent have nothing to cancel and are ignored.
            var productionComponent = producer.GetComponent<ProductionComponent>();

            if(productionComponent == null)
            {
                return;
            }

            FlowControl.For(0, productionComponent.MaximumQueues-1, index =>
            {
                // Passing a null item makes CancelItemHelper cancel everything in this tag's
                // queue, with Queue as the target.
                CancelItemHelper(producer, productionComponent.GetQueueTag(index), null, CancelProductionEventTarget.Queue, entityProcess, releaseSpawnPayload);
                return true;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TryCancelProductionItem(Entity<Sim> producer, int itemID, Tag tag, EntityProcess<Sim, SimCreationPayload> entityProcess, ProductionProcessor.ReleaseSpawnPayloadDelegate releaseSpawnPayload)
        {
            var productionComponent = producer.GetComponent<ProductionComponent>();

            if(productionComponent == null)
            {
                return;
            }

            // Looks up the item by ID in the tag's list. Only the first match is cancelled, and an
            // unknown ID does nothing.
            for(var i = 0; i < productionComponent.Producing(tag).Count; ++i)
            {
                var item = productionComponent.ProducingAt(tag, i);

                if(item.ItemID != itemID)
                    continue;

                // An item found in the queue's ProductionSlots is reported as Production, and
                // anything else as Queue.
                CancelItemHelper(producer, tag, item, productionComponent.GetQueue(tag).ProductionSlots.Contains(item) ? CancelProductionEventTarget.Production : CancelProductionEventTarget.Queue, entityProcess, releaseSpawnPayload);
                break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CancelItemHelper(Entity<Sim> producer, Tag queueTag, ProductionItem productionItem, CancelProductionEventTarget cancelTarget, EntityProcess<Sim, SimCreationPayload> entityProcess, ProductionProcessor.ReleaseSpawnPayloadDelegate releaseSpawnPayload)
        {
            // There is no null check here, so callers must pass a producer that has a
            // ProductionComponent; both cancel entry points check for one before calling.
            var productionComponent = producer.GetComponent<ProductionComponent>();

            if(productionItem != null)
            {
                productionComponent.RemoveItem(productionItem);
                // The cancelled production is told before it is released (the tech tree processor
                // releases the lock of a tech it produces).
                entityProcess.Post(ProductionCancelledEvent<Sim>.GetEvent(producer, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer), productionItem.TechProduction));
                RefundAndReleaseItem(productionItem, entityProcess, releaseSpawnPayload);
            }
            else
            {
                // With no item given, every item of the tag's queue is reported and refunded one
                // by one. Only then is the queue cleared, so the loop still sees every item.
                FlowControl.For(0, productionComponent.Producing(queueTag).Count - 1, i =>
                {
                    var item = productionComponent.ProducingAt(queueTag, i);
                    entityProcess.Post(ProductionCancelledEvent<Sim>.GetEvent(producer, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer), item.TechProduction));
                    RefundAndReleaseItem(item, entityProcess, releaseSpawnPayload);
                    return true;
                });
                productionComponent.ClearQueue(queueTag);
            }

            // Whether the item was waiting or in production, the queue's change is told.
            entityProcess.Post(FacilityProductionQueueChangedEvent.GetEvent((int)FacilityProductionQueueChangedEvent.ActionID.ItemCanceled, producer, queueTag, null));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RefundAndReleaseItem(ProductionItem productionItem, IEventBroadcaster eventBroadcaster, ProductionProcessor.ReleaseSpawnPayloadDelegate releaseSpawnPayload)
        {
            // Order matters: both the spawn payloads and the invoice are read from the item, so
            // Release comes last.
            RefundSpawnPayloads(productionItem, eventBroadcaster, releaseSpawnPayload);
            productionItem.RefundAndCancelAssociatedInvoice();
            productionItem.Release();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RefundSpawnPayloads(ProductionItem productionItem, IEventBroadcaster eventBroadcaster, ProductionProcessor.ReleaseSpawnPayloadDelegate releaseSpawnPayload)
        {
            // Each borrowed payload goes to the caller's release delegate. The list is then
            // cleared, and the using block disposes the borrowed pool.
            using(var borrowedPool = productionItem.BorrowedSpawnPayloads())
            {
                for(int i = 0; i < borrowedPool.Count; ++i)
                {
                    releaseSpawnPayload(eventBroadcaster, borrowedPool[i]);
                }
                borrowedPool.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Tag GetQueueTagByTagsAttributes(ProductionLoadoutAttributes productionLoadoutAttributes, TagsAttributes tagsAttributes)
        {
            // A loadout override takes priority. No override means the blueprint's own queue tag
            // (its first tag) is used.
            Tag value = productionLoadoutAttributes.OverrideDefaultTag;
            // Returns null when there is no override and the tag list is null or empty; for
            // example, no override with tags X and Y gives X.
            return value != null ? value : (tagsAttributes.Tags != null && tagsAttributes.Tags.Count > 0 ? tagsAttributes.Tags[0] : null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TryTriggerProductionEventFromProductionActionTable(ProductionLoadoutAttributes.ProductionEventID eventID, EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> productionEvents, Entity<Sim> producerEntity, IEventBroadcaster eventBroadcaster)
        {
            ProductionLoadoutAttributes.ProductionSimEventTrigger productionSimEventTrigger;

            // productionEvents must not be null, and the callers in this class check ActionTable
            // first. An event ID with no trigger posts nothing.
            if(!productionEvents.TryGetEvent(eventID, out productionSimEventTrigger))
                return;

            TriggerActions(productionSimEventTrigger, producerEntity, eventBroadcaster);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TryTriggerProductionEvent(ProductionLoadoutAttributes.ProductionEventID eventID, ProductionLoadoutAttributes loadoutAttrs, Entity<Sim> producer, IEventBroadcaster eventBroadcaster)
        {
            // Does the same lookup as the action-table variant, but a missing loadout or trigger
            // table simply returns.
            if(loadoutAttrs == null || loadoutAttrs.EventTriggers == null)
                return;

            ProductionLoadoutAttributes.ProductionSimEventTrigger trigger;

            if(!loadoutAttrs.EventTriggers.TryGetEvent(eventID, out trigger))
                return;

            TriggerActions(trigger, producer, eventBroadcaster);
        }

        /// <summary>
        /// The trigger's action runs on the producer for the producer's commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TriggerActions(ProductionLoadoutAttributes.ProductionSimEventTrigger trigger, Entity<Sim> producer, IEventBroadcaster eventBroadcaster)
        {
            // A missing TriggeredAction, Resolved or Action ends the call without posting
            // anything. Otherwise the action is queued with no completion event type and no
            // target.
            ActionBase action = trigger.TriggeredAction?.Resolved?.Action;
            if(action == null)
                return;

            eventBroadcaster.Post(EnqueueActionEvent.GetEvent(action, producer, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer), producer, ActionCollectionCompletionEventType.None, Target<Sim>.None));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetPopulationForEntity(Entity<Sim> entity)
        {
            // Sums the population amount of the entity's commander, and the list holds at most
            // that one commander. The result is 0 when there is no CommanderOwnership, and a
            // commander without a PopulationComponent or with null Attributes adds 0.
            var result = 0;
            var factionParticipantComponent = entity.GetComponent<CommanderOwnership<Sim>>();
            var commanders = factionParticipantComponent != null ? new Collection<Entity<Sim>> { factionParticipantComponent.CommanderEntity } : null;

            if(commanders == null)
                return 0;

            for(var i = 0; i < commanders.Count; i++)
            {
                var commander = commanders[i];

                var populationComponent = commander.GetComponent<PopulationComponent>();

                if(populationComponent == null)
                    continue;

                result += populationComponent.Attributes != null ? populationComponent.Attributes.Amount : 0;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetPopulationForBlueprint(EntityBlueprint blueprint, Entity<Sim> commander)
        {
            var resultBlueprint = blueprint;

            var populationAttributes = resultBlueprint.GetElement<PopulationAttributes>();

            return populationAttributes?.Amount ?? 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ProductionEnqueueResult HasEnoughInventory(GameAttributes gameAttributes, Entity<Sim> entity, Collection<InventoryCostData> inventoryCosts, Collection<InventoryInvoice<Sim>> invoices)
        {
            // On success the borrowed invoices are cancelled at once, so this checks affordability
            // without charging. The result is passed back unchanged.
            var result = gameAttributes.BorrowInvoices(entity, inventoryCosts, invoices);

            if(result == ProductionEnqueueResult.Success)
                gameAttributes.CancelInvoices(invoices);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ProductionEnqueueResult HasEnoughQueueRoom(ProductionComponent productionComponent, Tag queueTag)
        {
            // Only capacity above zero counts as room; zero or a negative value gives QueueFull.
            return productionComponent.CurrentQueueCapacity(queueTag) > 0 ? ProductionEnqueueResult.Success : ProductionEnqueueResult.QueueFull;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetProductionInfo(ProductionComponent productionComponent, out int numberOfItems, out Real totalProductionTimeLeft)
        {
            numberOfItems = 0;
            totalProductionTimeLeft = Real.Zero;

            for(var i = 0; i < productionComponent.MaximumQueues; ++i)
            {
                foreach(var productionItem in productionComponent.Producing(productionComponent.GetQueueTag(i)))
                {
                    totalProductionTimeLeft += Real.FromRawValue(productionItem.ProductionAmount - productionItem.CurrentProductionTicks);
                    numberOfItems++;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private static void AssertThatPayerEntityHasInventories(Entity<Sim> payerEntity, ProductionAttributes productionAttributes)
        {
            for(var i = 0; i < productionAttributes.InventoryCosts.Count; i++)
            {
                var result = StoreHelper<Sim>.HasInventoryForEntity(payerEntity, productionAttributes.InventoryCosts[i].Inventory);
            }
        }
    }
}
