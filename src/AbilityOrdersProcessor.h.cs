using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Brain;
using Carbon.Console;
using Carbon.Core;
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
using Carbon.PlayerInput.Simulation;
using Carbon.Simulation.Data;
using Carbon.Simulation.HeroicAbilities;
using Carbon.Timing;
using Carbon.UI.Simulation;

namespace Carbon.Simulation {
    /// <summary>
    /// Turns ability commands into per-entity orders, runs them each step, and handles cancel
    /// requests, ability removal, autocast toggles and lifetime stage changes.
    /// </summary>
    public sealed class AbilityOrdersProcessor : SimProcessorBase, IUse<GameAttributes> {
        static readonly Name sAbilityOrdersLabel;

        /// <summary>
        /// Starting capacities: about 20 commands queued per step, and up to 2400 cancel requests.
        /// </summary>
        const int kExpectedAbilityCommandQueueSize = 20;
        const int kExpectedCancelRequestQueueSize = 2400;

        /// <summary>
        /// Scratch list refilled for each command with the casters in one activation group; its
        /// contents do not live past that command.
        /// </summary>
        readonly Collection<Entity<Sim>> mCastersForActivationGroupScratchpad;

        /// <summary>
        /// Commands are buffered here by the enqueue handler and applied later in
        /// ProcessAbilityCommandQueue, so events arriving mid-step do not change orders while
        /// entities are being processed.
        /// </summary>
        readonly Collection<AbilityCommandRecord> mAbilityCommandQueue;

        /// <summary>
        /// Cancel requests are also deferred, so a cancel and an enqueue in the same step are
        /// applied in processing order, not arrival order.
        /// </summary>
        readonly Collection<CancelAbilityOrderRequestRecord> mCancelRequestQueue;

        readonly Carbon.Core.Collections.Collection<InventoryInvoice<Sim>> mInventoryInvoiceScratchpad;

        GameAttributes mGameAttributes;

        EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// Stored once so the per-entity pass does not allocate a delegate every step.
        /// </summary>
        readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessAbilityOrdersDelegate;

        Carbon.Core.Pooling.StackPool<AbilityCommandRecord> mAbilityCommandRecordPool;

        /// <summary>
        /// Static switch for the debug-only default goal type assertion.
        /// </summary>
        static bool sSkipAssertDefaultGoalTypes;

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

        /// <summary>
        /// Applies buffered commands, returning each record to its pool once done.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ProcessAbilityCommandQueue() {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessCancelRequestQueue() {
            throw null;
        }


        /// <summary>
        /// Runs every step for each entity that has ability orders: starts, advances or finishes
        /// its active and queued orders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAbilityOrders(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EnqueueAbilityOrderEventHandler(EnqueueAbilityOrderEvent ev) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelAbilityOrderRequestEventHandler(CancelAbilityOrderRequestEvent ev) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityRemovedEventHandler(AbilityRemovedEvent ev) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityAutocastToggledEventHandler(AbilityAutocastToggledEvent ev) {
            throw null;
        }

        /// <summary>
        /// Reserved from the record pool; each one must be passed to ReleaseAbilityCommandRecord
        /// after it has been processed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        AbilityCommandRecord ReserveAbilityCommandRecord(
            Entity<Sim> issuingCommander,
            AbilityAttributes ability,
            Collection<Entity<Sim>> casterEntities,
            Collection<Target<Sim>> targets,
            OrderQueueOption queueOption,
            AbilityOrderFulfilledDelegate onAbilityOrderFulfilled,
            AbilityOrderInitialisedDelegate onAbilityOrderInitialised
        ) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReleaseAbilityCommandRecord(AbilityCommandRecord record) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PopulateCastersForAbility(AbilityCommandRecord abilityCommandRecord, Collection<Entity<Sim>> castersForActivationGroupScratchpad) {
            throw null;
        }

        /// <summary>
        /// Returns whether at least one caster accepted the order; a false result means no caster
        /// took it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool AssignAbilityOrderToCasters(AbilityCommandRecord abilityCommandRecord, Collection<Entity<Sim>> casters) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool OrderIsCompleteForEntity(Entity<Sim> entity, AbilityOrder abilityOrder) {
            throw null;
        }


        /// <summary>
        /// The queue option decides whether the order is added after existing orders or replaces
        /// them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void EnqueueOrderForEntity(Entity<Sim> entity, AbilityOrder abilityOrder, OrderQueueOption queueOption) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateAbilityOrdersExecutionState(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, AbilityOrdersExecutionState toState) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool OrderStartedForEntity(Ability ability, AbilityOrder abilityOrder) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool StartOrderForEntity(Entity<Sim> entity, Ability abilityToCast, AbilityOrdersComponent abilityOrders, AbilityOrder abilityOrder) {
            throw null;
        }

        /// <summary>
        /// Either starts the cast or moves the caster toward the target when it is out of range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool TryCastOrGetInRange(Entity<Sim> entity, AbilityOrder abilityOrder, Ability abilityToCast, EntityProcess<Sim, SimCreationPayload> entityProcess) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetGetInRange(Entity<Sim> entity, Target<Sim> targetToGetInRangeOf, Ability abilityToCast) {
            throw null;
        }

        /// <summary>
        /// Static and stateless; picks the nearest target the caster cannot yet reach.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Target<Sim> TryGetClosestTargetOutOfAbilityRange(Entity<Sim> casterEntity, AbilityOrder abilityOrder, Ability abilityToCast) {
            throw null;
        }

        /// <summary>
        /// The last-active-order flag lets the caller mark when the active stack becomes empty
        /// after this stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrderForEntity(Entity<Sim> entity, AbilityOrder abilityOrder, Ability abilityToCast, bool isLastActiveOrder) {
            throw null;
        }

        /// <summary>
        /// Changes can be sent without broadcasting, for bulk clears that raise one event at the
        /// end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelOrderForEntity(Entity<Sim> entity, AbilityOrder abilityOrder, bool broadcastChanges = true) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RemoveEntityFromOrder(Entity<Sim> entity, AbilityOrder abilityOrder, AbilityOrderStatus removalType, bool broadcastChanges = true) {
            throw null;
        }

        /// <summary>
        /// By default abilities marked uninterruptible keep running; pass true to stop them as
        /// well.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrders(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, bool canStopUninterruptibleAbilities = false) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrder(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, ID<IAbilityOrderID> abilityOrderID, bool canStopUninterruptibleAbilities = false) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrdersForAbility(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, AbilityAttributes abilityAttributes, bool canStopUninterruptibleAbilities = false) {
            throw null;
        }

        /// <summary>
        /// Suppressing broadcast avoids sending one change per order when the caller reports the
        /// clear as a whole.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ClearOrderQueue(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, bool broadcastChanges = true) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelQueuedOrderForAbilityOrderID(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, ID<IAbilityOrderID> abilityOrderID) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelQueuedOrdersForAbility(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, AbilityAttributes ability) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReleaseAbilityOrder(AbilityOrder abilityOrder) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnAbilityOrderStatusChanged(Entity<Sim> entity, AbilityOrder abilityOrder, AbilityOrderStatus toStatus) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnAbilityOrderQueueModified(Entity<Sim> entity, AbilityOrdersComponent abilityOrders) {
            throw null;
        }

        /// <summary>
        /// Only compiled in when the entity debug menu feature is defined; calls vanish otherwise,
        /// so it must have no side effects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_ENTITY_DEBUG_MENU")]
        void OnAbilityOrdersExecutionStateChanged(Entity<Sim> entity, AbilityOrdersExecutionState toState) {
            throw null;
        }

        /// <summary>
        /// Debug-only checks; calls are removed from release builds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        void AssertEntityIsExecutingAutomaticGoal(Entity<Sim> entity) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        void AssertCorrectDefaultGoalType(Entity<Sim> entity) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        void AssertNoActiveGoalsOnOrderDequeue(Entity<Sim> entity, AbilityOrder currentOrder) {
            throw null;
        }

        /// <summary>
        /// Static helpers so other systems can inspect an entity's order state without this
        /// processor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityExecutingLastOrder(Entity<Sim> entity) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityStuckTryingToReachAPosition(Entity<Sim> entity) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service) {
            throw null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service) {
            throw null;
        }
    }
}
