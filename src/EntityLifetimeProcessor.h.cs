/*
 * Runs the actions that an entity's blueprint attaches to its lifetime stages and to its death,
 * and pays death rewards. Stage events look up the blueprint's lifetime element and enqueue each
 * matching trigger's action with a pooled context, which comes back when an
 * ActionThreadTerminatedEvent names a thread carrying it. Kill events enqueue up to three death
 * actions, against the dying entity, the killer and the killer's commander. When the victim's
 * commander counts the killer's as hostile, they also add reward amounts to the stores of the
 * recipients the invoices name. All of this happens in the handlers.
 */
using System.Runtime.CompilerServices;
using Carbon.Animation.Data;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.CampaignEvents.Data;
using Carbon.Console;
using Carbon.Core;
using Carbon.Core.Accelerators;
using Carbon.Core.Collections;
using Carbon.Core.Debugging;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Random;
using Carbon.Core.Services;
using Carbon.Diagnostics;
using Carbon.Network;
using Carbon.Network.Attributes;
using Carbon.Network.Data;
using Carbon.Network.Replication;
using Carbon.Network.Serialization;
using Carbon.Network.Simulation;
using Carbon.Simulation.Data;
using Carbon.Simulation.HeroicAbilities;
using Carbon.Timing;

namespace Carbon.Simulation {
    public sealed class EntityLifetimeProcessor : SimProcessorBase, IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters> {
        private static readonly Name sNoOpName;

        /// <summary>
        /// Filled by CreateInvoices for each reward payment and released at the end of it.
        /// </summary>
        private readonly Collection<InventoryInvoice<Sim>> mInventoryInvoiceScratchpad;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// 2400 contexts are reserved up front; 10 is passed to the pool as its second argument.
        /// </summary>
        const int kActionTriggerContextPoolSize = 2400;
        const int kActionTriggerContextPoolGrowth = 10;
        readonly StackPool<EntityLifetimeActionTriggerContext> mActionTriggerContextPool;

        RequirementValidator<Sim> mRequirementValidator;

        static EntityLifetimeProcessor() {
            sNoOpName = new Name(nameof(EntityLifetimeProcessor));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityLifetimeProcessor()
            : base(SimProfilerCategory.Actions, "Entity Lifetime Processor") {
            mInventoryInvoiceScratchpad = new Collection<InventoryInvoice<Sim>>(InventoryInvoice<Sim>.kInvoiceCollectionInitialCapacity);
            mActionTriggerContextPool = new StackPool<EntityLifetimeActionTriggerContext>(kActionTriggerContextPoolSize, kActionTriggerContextPoolGrowth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            // Everything here is driven by the lifetime, kill and thread events; there is no
            // per-tick work.
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            mEntityProcess = entityProcess;
            // The rewards are paid through pooled invoices.
            InventoryInvoice<Sim>.InitializePool();
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            entityProcess.AddHandler<ActionThreadTerminatedEvent>(OnActionThreadTerminatedEvent);
            entityProcess.AddHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            entityProcess.RemoveHandler<ActionThreadTerminatedEvent>(OnActionThreadTerminatedEvent);
            entityProcess.RemoveHandler<EntitiesKilledEvent>(OnEntitiesKilledEvent);
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev) {
            Entity<Sim> entity = ev.UpdatedEntity;
            // No blueprint, or no lifetime element in it, means the entity has no lifetime
            // actions.
            EntityLifetimeActionAttributes lifetimeActionAttrs = GetBlueprintElement<EntityLifetimeActionAttributes>(entity);
            if (lifetimeActionAttrs == null) {
                return;
            }

            // The commander is None for an entity without commander ownership; the triggers still
            // fire.
            TryTriggerLifetimeAction(ev.NewStage, lifetimeActionAttrs, entity, GetCommander(entity), new EntityLifetimeActionTriggerParameters(entity));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnActionThreadTerminatedEvent(ActionThreadTerminatedEvent ev) {
            // Only threads started here carry a lifetime context; its pool slot is handed back
            // once the thread is over.
            if (ev.Thread != null && ev.Thread.ActionTriggerContext is EntityLifetimeActionTriggerContext context) {
                // Release goes through the interface, which clears the orientation before pooling
                // the context.
                ActionTriggerer.Release(context);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnEntitiesKilledEvent(EntitiesKilledEvent ev) {
            // Each killed entity is handled on its own, in the collection's order.
            foreach (var killedEntity in ev.KilledEntities) {
                HandleKilledEntity(killedEntity.Value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleKilledEntity(KillEntityPayload payload) {
            Entity<Sim> killedEntity = payload.KilledEntity;
            // An entity whose blueprint has no death element gets no actions and no rewards.
            DeathAttributes deathAttrs = GetBlueprintElement<DeathAttributes>(killedEntity);
            if (deathAttrs == null) {
                return;
            }

            Entity<Sim> killedEntityCommander = GetCommander(killedEntity);
            Entity<Sim> killingEntity = payload.KillingEntity;
            // The killer's commander comes from the payload rather than from the killer entity.
            Entity<Sim> killingEntityCommander = payload.KillingEntityCommander;

            // Each action runs against its own principal: the dying entity, the killer and the
            // killer's commander.
            TriggerOnDeathAction(deathAttrs.ActionOnDyingEntity?.Resolved, killedEntity, killedEntityCommander, killedEntity);
            TriggerOnDeathAction(deathAttrs.ActionOnKillingEntity?.Resolved, killedEntity, killedEntityCommander, killingEntity);
            TriggerOnDeathAction(deathAttrs.ActionOnKillingEntityCommander?.Resolved, killedEntity, killedEntityCommander, killingEntityCommander);

            // Rewards are paid only across hostile lines: the victim when a hostile killed it, the
            // killer when it killed a hostile.
            if (IsHostile(killedEntityCommander, killingEntityCommander)) {
                AwardInventoryToEntity(deathAttrs.InventoryRewardToDyingEntity, killedEntity, killedEntityCommander);
                AwardInventoryToEntity(deathAttrs.InventoryRewardToKillingEntity, killingEntity, killingEntityCommander);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void TriggerOnDeathAction(ActionProviderBase actionProviderToTrigger, Entity<Sim> killedEntity, Entity<Sim> killedEntityCommander, Entity<Sim> principal) {
            // Skips a missing provider or action, and a principal that is None, such as the
            // commander of a killer that has none.
            if (actionProviderToTrigger == null || actionProviderToTrigger.Action == null || !principal.IsValid) {
                return;
            }

            // The dying entity and its commander are passed in all three calls; only the principal
            // differs.
            mEntityProcess.Post(EnqueueActionEvent.GetEvent(actionProviderToTrigger.Action, killedEntity, killedEntityCommander, principal,
                ActionCollectionCompletionEventType.None, ActionHelper.GetAccessoryBasedOnEntity(killedEntity)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void TryTriggerLifetimeAction(EntityLifetimeStage eventID, EntityLifetimeActionAttributes lifetimeActionAttrs, Entity<Sim> executingEntity, Entity<Sim> commander, EntityLifetimeActionTriggerParameters actionTriggerParameters) {
            if (lifetimeActionAttrs.EventTriggers == null) {
                return;
            }

            // Every trigger whose EventID equals the new stage fires; two triggers for the same
            // stage enqueue two actions, each with its own context.
            foreach (var trigger in lifetimeActionAttrs.EventTriggers) {
                if (trigger == null || trigger.EventID != eventID) {
                    continue;
                }

                ActionProviderBase actionProvider = trigger.TriggeredAction?.Resolved;
                if (actionProvider == null || actionProvider.Action == null) {
                    continue;
                }

                // The context goes back to the pool when the thread running the action ends.
                EntityLifetimeActionTriggerContext context = ActionTriggerer.Reserve(actionTriggerParameters);
                // The entity is passed as both the executing entity and the principal.
                mEntityProcess.Post(EnqueueActionEvent.GetEvent(actionProvider.Action, executingEntity, commander, executingEntity,
                    trigger.CompletionEventType, Target<Sim>.None, actionTriggerContext: context));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AwardInventoryToEntity(InventoryCostCollection inventoryReward, Entity<Sim> recipient, Entity<Sim> recipientCommander) {
            // A missing or empty reward, or an invalid recipient, pays nothing.
            if (inventoryReward == null || inventoryReward.Count == 0 || !recipient.IsValid) {
                return;
            }

            // A new collection is allocated for each payment.
            var costs = new Collection<InventoryCostData>(inventoryReward.Count);
            foreach (InventoryCost reward in inventoryReward) {
                // Commander-held inventories need a commander to receive them.
                if (reward.Recipient != CostRecipient.Entity && !recipientCommander.IsValid) {
                    continue;
                }
                costs.Add(new InventoryCostData(reward));
            }
            if (costs.Count == 0) {
                return;
            }

            // CreateInvoices fills the scratchpad that the loop below reads; its invoices are
            // released at the end.
            InventoryInvoice<Sim>.CreateInvoices(recipient, recipientCommander, costs, mInventoryInvoiceScratchpad);
            foreach (InventoryInvoice<Sim> invoice in mInventoryInvoiceScratchpad) {
                // A recipient without a store gets nothing from its invoice, and an inventory the
                // store lacks is skipped in the same way.
                if (!invoice.Recipient.TryGetComponent(out Store<Sim> store)) {
                    continue;
                }

                foreach (InventoryCostData cost in invoice.Costs) {
                    Inventory inventory = store.InventoryManager.GetInventory(cost.Inventory);
                    if (inventory != null) {
                        inventory.AddAmount(cost.Amount);
                    }
                }
            }
            InventoryInvoice<Sim>.Release(mInventoryInvoiceScratchpad);
        }

        IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters> ActionTriggerer {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Lets the class call its own explicitly implemented Reserve and Release.
                return this;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        EntityLifetimeActionTriggerContext IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters>.Reserve(EntityLifetimeActionTriggerParameters parameters) {
            // Pooled contexts come back with their orientation cleared (see Release).
            return mActionTriggerContextPool.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters>.Release(EntityLifetimeActionTriggerContext actionTriggerContext) {
            actionTriggerContext.Orientation = default;
            mActionTriggerContextPool.Release(actionTriggerContext);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static TElement GetBlueprintElement<TElement>(Entity<Sim> entity) where TElement : EntityBlueprintElement, new() {
            // Null for an invalid entity, for one without an initialisation component, or for one
            // without a blueprint.
            if (!entity.IsValid || !entity.TryGetComponent(out EntityInitializationComponent<Sim> initialization) || initialization.Blueprint == null) {
                return null;
            }
            return initialization.Blueprint.GetElement<TElement>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Entity<Sim> GetCommander(Entity<Sim> entity) {
            // None when the entity is invalid or has no commander ownership.
            return entity.IsValid && entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : Entity<Sim>.None;
        }

        /// <summary>
        /// Two commanders are hostile when the first one's relation collection names the second as
        /// hostile; a commander is never hostile to itself, and a missing entry counts as the
        /// default (neutral) relation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsHostile(Entity<Sim> commander, Entity<Sim> otherCommander) {
            if (!commander.IsValid || !otherCommander.IsValid || commander == otherCommander) {
                return false;
            }
            // Hostility is a flag test on the current relation, so a relation that combines
            // Hostile with other flags still counts.
            return commander.TryGetComponent(out CommanderRelationCollection<Sim> relations)
                && relations.TryGetValue(otherCommander, out CommanderRelation<Sim> relation)
                && relation != null
                && (relation.CurrentRelation & DiplomacyState.Hostile) != 0;
        }
    }
}
