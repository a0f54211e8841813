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
    /// <summary>
    /// Reacts to entity lifetime stages and kills, triggering configured lifetime or death actions
    /// and awarding inventory rewards, and acts as the triggerer that hands out and takes back
    /// action contexts.
    /// </summary>
    public sealed class EntityLifetimeProcessor : SimProcessorBase, IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters> {
        private static readonly Name sNoOpName;

        /// <summary>
        /// Reused between calls to avoid allocating invoices each time; its contents are only valid
        /// during a single use.
        /// </summary>
        private readonly Collection<InventoryInvoice<Sim>> mInventoryInvoiceScratchpad;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// Contexts for triggered lifetime actions are pooled; 2400 are created up front and the
        /// pool grows by 10 when it runs out.
        /// </summary>
        const int kActionTriggerContextPoolSize = 2400;
        const int kActionTriggerContextPoolGrowth = 10;
        readonly StackPool<EntityLifetimeActionTriggerContext> mActionTriggerContextPool;

        SimRequirementValidator mRequirementValidator;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnActionThreadTerminatedEvent(ActionThreadTerminatedEvent ev) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnEntitiesKilledEvent(EntitiesKilledEvent ev) {
            throw null;
        }

        /// <summary>
        /// Handles one killed entity from a kill event, which may report several entities at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleKilledEntity(KillEntityPayload payload) {
            throw null;
        }

        /// <summary>
        /// The killed entity's commander is passed separately from the principal, so the action can
        /// tell the owner of the dead unit apart from whoever caused the death.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void TriggerOnDeathAction(ActionProviderBase actionProviderToTrigger, Entity<Sim> killedEntity, Entity<Sim> killedEntityCommander, Entity<Sim> principal) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void TryTriggerLifetimeAction(EntityLifetimeStage eventID, EntityLifetimeActionAttributes lifetimeActionAttrs, Entity<Sim> executingEntity, Entity<Sim> commander, EntityLifetimeActionTriggerParameters actionTriggerParameters) {
            throw null;
        }

        /// <summary>
        /// Reward goes to the recipient, with its commander passed alongside for the inventory that
        /// belongs to the commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void AwardInventoryToEntity(InventoryCostCollection inventoryReward, Entity<Sim> recipient, Entity<Sim> recipientCommander) {
            throw null;
        }

        IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters> ActionTriggerer {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                throw null;
            }
        }

        /// <summary>
        /// Every context reserved here must be handed back through Release, or the fixed-size pool
        /// drains.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        EntityLifetimeActionTriggerContext IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters>.Reserve(EntityLifetimeActionTriggerParameters parameters) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IActionTriggerer<EntityLifetimeActionTriggerContext, EntityLifetimeActionTriggerParameters>.Release(EntityLifetimeActionTriggerContext actionTriggerContext) {
            throw null;
        }

    }
}
