/*
 * Turns ability commands into orders and runs those orders on each caster every step. Event
 * handlers only buffer commands and cancel requests. DoProcess applies the buffered commands, then
 * the cancels, then visits each entity that has an AbilityOrdersComponent: it ends complete
 * orders, retries orders not yet casting, and starts the oldest queued order when none runs. One
 * pooled AbilityOrder is shared by all casters of a command. Each caster that leaves it reports a
 * status change, and the order returns to the pool when its last caster leaves. An order casts by
 * setting the ability's cast input once its targets are in range, or by adding a get-in-range
 * goal.
 */
using System.Linq;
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
    public sealed class AbilityOrdersProcessor : SimProcessorBase, IUse<GameAttributes> {
        /// <summary>
        /// Prefix of the debug message posted when the execution state changes.
        /// </summary>
        static readonly Name sAbilityOrdersLabel;

        const int kExpectedAbilityCommandQueueSize = 20;
        /// <summary>
        /// Each cancel event adds one record per caster it names, so this list grows with caster
        /// counts, not event counts.
        /// </summary>
        const int kExpectedCancelRequestQueueSize = 2400;

        /// <summary>
        /// Holds one command's activation group at a time and is cleared after every command.
        /// </summary>
        readonly Collection<Entity<Sim>> mCastersForActivationGroupScratchpad;

        /// <summary>
        /// Commands buffered by EnqueueAbilityOrderEventHandler until the next DoProcess.
        /// </summary>
        readonly Collection<AbilityCommandRecord> mAbilityCommandQueue;

        readonly Collection<CancelAbilityOrderRequestRecord> mCancelRequestQueue;

        /// <summary>
        /// Passed to the cast input's Setup whenever TryCastOrGetInRange fills an ability's input.
        /// </summary>
        readonly Carbon.Core.Collections.Collection<InventoryInvoice<Sim>> mInventoryInvoiceScratchpad;

        /// <summary>
        /// Bound through IUse and read by ValidateAbility, so casting in range needs it bound.
        /// </summary>
        GameAttributes mGameAttributes;

        EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// Made once in the constructor from the method group, so each step's query reuses it
        /// instead of building a new delegate.
        /// </summary>
        readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessAbilityOrdersDelegate;

        /// <summary>
        /// Created in OnInitialize and dropped in OnShutdown; the command queue holds records taken
        /// from it.
        /// </summary>
        Carbon.Core.Pooling.StackPool<AbilityCommandRecord> mAbilityCommandRecordPool;

        /// <summary>
        /// When true, AssertCorrectDefaultGoalType returns without checking.
        /// </summary>
        static bool sSkipAssertDefaultGoalTypes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AbilityOrdersProcessor() {
            sAbilityOrdersLabel = new Name(nameof(AbilityOrdersComponent));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AbilityOrdersProcessor()
            : base(SimProfilerCategory.Abilities, nameof(AbilityOrdersProcessor)) {
            // Capacity matches the per-order caster limit that PopulateCastersForAbility enforces.
            mCastersForActivationGroupScratchpad = new Collection<Entity<Sim>>(AbilityOrderBase.kMaxEntitiesPerAbilityOrder);
            mAbilityCommandQueue = new Collection<AbilityCommandRecord>(kExpectedAbilityCommandQueueSize);
            mCancelRequestQueue = new Collection<CancelAbilityOrderRequestRecord>(kExpectedCancelRequestQueueSize);
            mInventoryInvoiceScratchpad = new Carbon.Core.Collections.Collection<InventoryInvoice<Sim>>();
            mProcessAbilityOrdersDelegate = ProcessAbilityOrders;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            // Commands and cancels buffered since the last step are applied before any entity is
            // processed, commands first.
            ProcessAbilityCommandQueue();
            ProcessCancelRequestQueue();
            // Entities are visited through the cached delegate; the commands and cancels applied
            // above may already have changed their lists in this step.
            entityProcess.EntitySystem.Query().HasAll<AbilityOrdersComponent>().Do(mProcessAbilityOrdersDelegate, entityProcess, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            mEntityProcess = entityProcess;
            // The record pool starts with room for 20 records.
            mAbilityCommandRecordPool = new Carbon.Core.Pooling.StackPool<AbilityCommandRecord>(kExpectedAbilityCommandQueueSize);
            // This also creates the order pool and restarts the order ID counter.
            AbilityOrdersComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // The handlers only buffer records or change orders directly; queued commands wait for
            // DoProcess.
            entityProcess.AddHandler<EnqueueAbilityOrderEvent>(EnqueueAbilityOrderEventHandler);
            entityProcess.AddHandler<CancelAbilityOrderRequestEvent>(CancelAbilityOrderRequestEventHandler);
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.AddHandler<AbilityRemovedEvent>(AbilityRemovedEventHandler);
            entityProcess.AddHandler<AbilityAutocastToggledEvent>(AbilityAutocastToggledEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            // Handlers come off first, so no record is added while the queues are being emptied.
            entityProcess.RemoveHandler<EnqueueAbilityOrderEvent>(EnqueueAbilityOrderEventHandler);
            entityProcess.RemoveHandler<CancelAbilityOrderRequestEvent>(CancelAbilityOrderRequestEventHandler);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            entityProcess.RemoveHandler<AbilityRemovedEvent>(AbilityRemovedEventHandler);
            entityProcess.RemoveHandler<AbilityAutocastToggledEvent>(AbilityAutocastToggledEventHandler);

            // Buffered command records go back to their pool before the pool is dropped; cancel
            // records are simply cleared.
            for (int i = 0; i < mAbilityCommandQueue.Count; ++i)
            {
                ReleaseAbilityCommandRecord(mAbilityCommandQueue[i]);
            }
            mAbilityCommandQueue.Clear();
            mCancelRequestQueue.Clear();

            AbilityOrdersComponent.ShutdownPooledComponentID();
            mAbilityCommandRecordPool = null;
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ProcessAbilityCommandQueue() {
            // Counted on every pass: a callback of an order may post a new command, which is then
            // applied in this same step.
            for (int i = 0; i < mAbilityCommandQueue.Count; ++i)
            {
                AbilityCommandRecord abilityCommandRecord = mAbilityCommandQueue[i];

                // A command with no usable caster makes no order, but its processed event is still
                // posted and its record released.
                PopulateCastersForAbility(abilityCommandRecord, mCastersForActivationGroupScratchpad);
                if (mCastersForActivationGroupScratchpad.Count > 0)
                {
                    AssignAbilityOrderToCasters(abilityCommandRecord, mCastersForActivationGroupScratchpad);
                }
                mCastersForActivationGroupScratchpad.Clear();

                // The event is built from the record's caster list before the record is cleared
                // and returned to the pool.
                mEntityProcess.Post(AbilityCommandRecordProcessedEvent.GetEvent(abilityCommandRecord.CasterEntities));
                ReleaseAbilityCommandRecord(abilityCommandRecord);
            }
            mAbilityCommandQueue.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessCancelRequestQueue() {
            for (int i = 0; i < mCancelRequestQueue.Count; ++i)
            {
                CancelAbilityOrderRequestRecord request = mCancelRequestQueue[i];
                Entity<Sim> entity = request.CasterEntity;
                // A caster that died or lost its component after the request was made is skipped.
                if (!entity.IsAlive || !entity.TryGetComponent(out AbilityOrdersComponent abilityOrders))
                {
                    continue;
                }

                // Both flags can be set; active orders are then stopped before queued ones are
                // cancelled.
                bool cancelActive = (request.OrderStatusFilter & AbilityOrderStatusFilter.Active) != 0;
                bool cancelQueued = (request.OrderStatusFilter & AbilityOrderStatusFilter.Queued) != 0;

                // A request names an ability or one order ID; naming neither cancels every order
                // the filter selects.
                if (request.AbilityToCancel != null)
                {
                    if (cancelActive)
                    {
                        // Uninterruptible active orders stay unless the request allows stopping
                        // them; queued orders have no such protection.
                        StopActiveOrdersForAbility(entity, abilityOrders, request.AbilityToCancel, request.CanStopUninterruptibleAbilities);
                    }
                    if (cancelQueued)
                    {
                        CancelQueuedOrdersForAbility(entity, abilityOrders, request.AbilityToCancel);
                    }
                }
                else if (request.AbilityIDToCancel.IsValid())
                {
                    if (cancelActive)
                    {
                        StopActiveOrder(entity, abilityOrders, request.AbilityIDToCancel, request.CanStopUninterruptibleAbilities);
                    }
                    if (cancelQueued)
                    {
                        CancelQueuedOrderForAbilityOrderID(entity, abilityOrders, request.AbilityIDToCancel);
                    }
                }
                else
                {
                    if (cancelActive)
                    {
                        StopActiveOrders(entity, abilityOrders, request.CanStopUninterruptibleAbilities);
                    }
                    if (cancelQueued)
                    {
                        ClearOrderQueue(entity, abilityOrders);
                    }
                }
            }
            mCancelRequestQueue.Clear();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAbilityOrders(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            // Only reached through the query in DoProcess, which selects entities that have this
            // component.
            AbilityOrdersComponent abilityOrders = entity.GetComponent<AbilityOrdersComponent>();

            // Each active order casts the caster's runtime ability record (Ability) from its
            // ability collection: an order ends once the ability side has reported its outcome
            // (or it is cancelled); until its cast has begun, it casts in range or asks the caster
            // to get in range.
            for (int i = abilityOrders.ActiveOrderStack.Count - 1; i >= 0; --i)
            {
                AbilityOrder abilityOrder = abilityOrders.ActiveOrderStack[i];
                // This may be null when the caster lacks the ability; TryCastOrGetInRange then
                // fails the order, and a later step stops it.
                Ability abilityToCast = entity.GetAbilityMatchingAttributes(abilityOrder.Ability);
                if (OrderIsCompleteForEntity(entity, abilityOrder))
                {
                    // Count is read before the removal, so 1 means this is the last active order
                    // and the entity goes back to its automatic goal.
                    StopActiveOrderForEntity(entity, abilityOrder, abilityToCast, abilityOrders.ActiveOrderStack.Count == 1);
                }
                else if (!OrderStartedForEntity(abilityToCast, abilityOrder))
                {
                    // Called every step until the ability holds the order as its in-use input; a
                    // busy ability or a caster still getting in range just leaves the order to try
                    // again.
                    TryCastOrGetInRange(entity, abilityOrder, abilityToCast, entityProcess);
                }
            }

            // With nothing running, the oldest queued order starts, and the goals the entity runs
            // meanwhile (its default goal, or what an earlier order left) give way to it.
            if (abilityOrders.ActiveOrderStack.Count == 0 && abilityOrders.OrderQueue.Count > 0)
            {
                // Oldest order first; a Push put its order at the head, so that order is dequeued
                // next.
                AbilityOrder nextOrder = abilityOrders.OrderQueue.DequeueHead();
                if (entity.HasComponent<GoalsComponent>())
                {
                    // Goals are exited before the order starts, which the debug check below
                    // expects.
                    GoalsProcessor.ExitActiveGoalStack(entity, entityProcess);
                }
                AssertNoActiveGoalsOnOrderDequeue(entity, nextOrder);
                // The queue has just lost an order; if it is now empty, a cleared event is posted.
                OnAbilityOrderQueueModified(entity, abilityOrders);
                // The ability is looked up again for the dequeued order; a failed start leaves
                // CompletedStatus set, so a later step stops the order.
                StartOrderForEntity(entity, entity.GetAbilityMatchingAttributes(nextOrder.Ability), abilityOrders, nextOrder);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EnqueueAbilityOrderEventHandler(EnqueueAbilityOrderEvent ev) {
            // The event's collections are copied into a pooled record: the event goes back to its
            // pool once handled.
            mAbilityCommandQueue.Add(ReserveAbilityCommandRecord(
                ev.IssuingCommander,
                ev.Ability,
                ev.CasterEntities,
                ev.Targets,
                ev.QueueOption,
                ev.OnAbilityOrderFulfilled,
                ev.OnAbilityOrderInitialised));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelAbilityOrderRequestEventHandler(CancelAbilityOrderRequestEvent ev) {
            // One record per caster: a cancel naming five casters adds five records, and each is
            // handled separately in the next step.
            for (int i = 0; i < ev.CasterEntities.Count; ++i)
            {
                mCancelRequestQueue.Add(new CancelAbilityOrderRequestRecord(
                    ev.CasterEntities[i],
                    ev.AbilityToCancel,
                    ev.AbilityOrderIDToCancel,
                    ev.OrderStatusFilter,
                    ev.CanStopUninterruptibleAbilities));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev) {
            // An entity being shut down drops every order, uninterruptible ones included, so no
            // order keeps listing it.
            if (ev.NewStage != EntityLifetimeStage.Shutdown)
            {
                return;
            }
            Entity<Sim> entity = ev.UpdatedEntity;
            if (!entity.TryGetComponent(out AbilityOrdersComponent abilityOrders))
            {
                return;
            }
            // Active orders go first, then the queue, with broadcasts on, so every order this
            // entity held reports Stopped or Cancelled.
            StopActiveOrders(entity, abilityOrders, true);
            ClearOrderQueue(entity, abilityOrders);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityRemovedEventHandler(AbilityRemovedEvent ev) {
            // A removed ability can no longer be cast, so its orders go whatever their state.
            Entity<Sim> entity = ev.CasterEntity;
            if (!entity.IsAlive || !entity.TryGetComponent(out AbilityOrdersComponent abilityOrders))
            {
                return;
            }
            // True lets uninterruptible orders of the removed ability stop too.
            StopActiveOrdersForAbility(entity, abilityOrders, ev.Ability, true);
            CancelQueuedOrdersForAbility(entity, abilityOrders, ev.Ability);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AbilityAutocastToggledEventHandler(AbilityAutocastToggledEvent ev) {
            // Once an ability's autocast changes, its autocast decides when it casts: the caster's
            // active orders for it that are still waiting to cast stop; orders already casting
            // run on.
            Entity<Sim> entity = ev.CasterEntity;
            if (!entity.IsAlive || !entity.TryGetComponent(out AbilityOrdersComponent abilityOrders))
            {
                return;
            }
            // The ability is looked up once; the loop matches orders by attributes, so every
            // active order for that ability is checked.
            Ability ability = entity.GetAbilityMatchingAttributes(ev.Ability);
            for (int i = abilityOrders.ActiveOrderStack.Count - 1; i >= 0; --i)
            {
                AbilityOrder abilityOrder = abilityOrders.ActiveOrderStack[i];
                if (abilityOrder.Ability == ev.Ability && !OrderStartedForEntity(ability, abilityOrder))
                {
                    // OrderStartedForEntity is false for a null ability, so if the caster lacks
                    // the ability, every matching active order stops.
                    StopActiveOrderForEntity(entity, abilityOrder, ability, abilityOrders.ActiveOrderStack.Count == 1);
                }
            }
        }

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
            // The pooled record's lists are appended to; ReleaseAbilityCommandRecord clears them,
            // so a reused record starts empty.
            AbilityCommandRecord record = mAbilityCommandRecordPool.Reserve();
            record.IssuingCommander = issuingCommander;
            record.Ability = ability;
            record.CasterEntities.AddRange(casterEntities);
            record.Targets.AddRange(targets);
            record.QueueOption = queueOption;
            record.OnAbilityOrderFulfilled = onAbilityOrderFulfilled;
            record.OnAbilityOrderInitialised = onAbilityOrderInitialised;
            return record;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReleaseAbilityCommandRecord(AbilityCommandRecord record) {
            // Every field is reset before release, so a pooled record holds no entity, attributes
            // or callback from its last command.
            record.IssuingCommander = default;
            record.Ability = null;
            record.CasterEntities.Clear();
            record.Targets.Clear();
            record.QueueOption = default;
            record.OnAbilityOrderFulfilled = null;
            record.OnAbilityOrderInitialised = null;
            mAbilityCommandRecordPool.Release(record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PopulateCastersForAbility(AbilityCommandRecord abilityCommandRecord, Collection<Entity<Sim>> castersForActivationGroupScratchpad) {
            // One activation group per command: the live casters that can take orders, each once,
            // up to the per-order limit.
            castersForActivationGroupScratchpad.Clear();
            Collection<Entity<Sim>> casters = abilityCommandRecord.CasterEntities;
            for (int i = 0; i < casters.Count; ++i)
            {
                // Once the limit is reached, the remaining casters are ignored even if valid; with
                // a limit of 3 and casters A, B, A, C, D, the group would be A, B, C, because the
                // repeated A is skipped by Contains.
                if (castersForActivationGroupScratchpad.Count >= AbilityOrderBase.kMaxEntitiesPerAbilityOrder)
                {
                    break;
                }
                Entity<Sim> caster = casters[i];
                if (caster.IsAlive
                    && caster.HasComponent<AbilityOrdersComponent>()
                    && !castersForActivationGroupScratchpad.Contains(caster))
                {
                    castersForActivationGroupScratchpad.Add(caster);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool AssignAbilityOrderToCasters(AbilityCommandRecord abilityCommandRecord, Collection<Entity<Sim>> casters) {
            // The first caster owns the activation group.
            AbilityOrder abilityOrder = AbilityOrdersComponent.ReserveAbilityOrder(abilityCommandRecord, casters[0]);

            for (int i = 0; i < casters.Count; ++i)
            {
                Entity<Sim> caster = casters[i];
                AbilityOrdersComponent abilityOrders = caster.GetComponent<AbilityOrdersComponent>();

                // A caster whose queue is full does not take the order; replacing the queue needs
                // room for one order.
                int maxQueuedOrders = abilityOrders.Attributes.MaxNumberOfQueuedOrders;
                // Example: with MaxNumberOfQueuedOrders 3 and 3 orders already queued, Enqueue and
                // Push skip the caster, while ClearAndEnqueue takes it because its queue is
                // emptied first. A maximum of 0 takes no order under any option.
                bool hasRoom = abilityCommandRecord.QueueOption == OrderQueueOption.ClearAndEnqueue
                    ? maxQueuedOrders > 0
                    : abilityOrders.OrderQueue.Count < maxQueuedOrders;
                if (!hasRoom)
                {
                    continue;
                }

                // Each caster taking the order is listed on it, and these listings are what keep
                // the order out of the pool.
                abilityOrder.IssuedToEntities.Add(caster);
                EnqueueOrderForEntity(caster, abilityOrder, abilityCommandRecord.QueueOption);
            }

            // No caster had room: the order is released at once, which posts its released event,
            // and no initialised callback or created event follows.
            if (abilityOrder.IssuedToEntities.Count == 0)
            {
                ReleaseAbilityOrder(abilityOrder);
                return false;
            }

            // The initialised callback runs once per order, after every caster has received it,
            // and before the created event is posted.
            abilityCommandRecord.OnAbilityOrderInitialised?.Invoke(abilityOrder);
            mEntityProcess.Post(AbilityOrderCreatedEvent.GetEvent(
                abilityOrder.AbilityOrderID,
                abilityOrder.IssuingCommander,
                abilityOrder.Ability,
                abilityOrder.IssuedToEntities,
                abilityOrder.Targets));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool OrderIsCompleteForEntity(Entity<Sim> entity, AbilityOrder abilityOrder) {
            // Complete once the ability side has reported an outcome, or once the entity is no
            // longer listed on the order.
            return abilityOrder.CompletedStatus != AbilityOrderFulfillmentStatus.None
                || !abilityOrder.IssuedToEntities.Contains(entity);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void EnqueueOrderForEntity(Entity<Sim> entity, AbilityOrder abilityOrder, OrderQueueOption queueOption) {
            AbilityOrdersComponent abilityOrders = entity.GetComponent<AbilityOrdersComponent>();
            Collection<AbilityOrder> orderQueue = abilityOrders.OrderQueue;

            switch (queueOption)
            {
                case OrderQueueOption.ClearAndEnqueue:
                    // The order replaces the caster's orders: the active ones stop (but those
                    // uninterruptible), and so does a move they left, unless it casts without
                    // interrupting them; it starts once none runs.
                    if (!abilityOrder.Ability.HasCastWithoutInterrupting)
                    {
                        // Uninterruptible active orders survive this default call, so the new
                        // order waits in the queue until they end.
                        StopActiveOrders(entity, abilityOrders);
                        if (abilityOrders.ActiveOrderStack.Count == 0)
                        {
                            StopGoal.StopMoving(entity, mEntityProcess);
                        }
                    }
                    // Every queued order is cancelled with broadcasts on, so each one reports
                    // Interrupted, and a cleared event is posted if the queue had orders.
                    ClearOrderQueue(entity, abilityOrders);
                    orderQueue.Add(abilityOrder);
                    break;
                case OrderQueueOption.Push:
                    // Every queued order moves back one place to free the front.
                    orderQueue.Add(abilityOrder);
                    // Example: queue [A, B] with C pushed becomes [A, B, C], then [A, B, B], then
                    // [A, A, B], and finally [C, A, B].
                    for (int i = orderQueue.Count - 1; i > 0; --i)
                    {
                        orderQueue[i] = orderQueue[i - 1];
                    }
                    orderQueue[0] = abilityOrder;
                    break;
                default:
                    orderQueue.Add(abilityOrder);
                    break;
            }

            // Queued is reported for this caster only; the cleared event below is never posted
            // here, because the queue now holds at least this order.
            OnAbilityOrderStatusChanged(entity, abilityOrder, AbilityOrderStatus.Queued);
            OnAbilityOrderQueueModified(entity, abilityOrders);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateAbilityOrdersExecutionState(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, AbilityOrdersExecutionState toState) {
            // A transition to the current state does nothing, so the debug notice fires only on a
            // real change.
            if (abilityOrders.ExecutionState == toState)
            {
                return;
            }
            abilityOrders.ExecutionState = toState;
            OnAbilityOrdersExecutionStateChanged(entity, toState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool OrderStartedForEntity(Ability ability, AbilityOrder abilityOrder) {
            // The order has started on the ability once the ability holds it as the input it
            // casts with; the ability drops that input when its cast ends.
            return ability != null
                && ability.InUseCastInput.IsValid
                && ability.InUseCastInput.AbilityOrderID == abilityOrder.AbilityOrderID;
        }

        /// <summary>
        /// The order becomes the caster's active order and, when the caster has the ability, is
        /// cast at once (or the caster asked to get in range); false when it could not be cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool StartOrderForEntity(Entity<Sim> entity, Ability abilityToCast, AbilityOrdersComponent abilityOrders, AbilityOrder abilityOrder) {
            if (abilityOrders.ActiveOrderStack.Count == 0)
            {
                AssertEntityIsExecutingAutomaticGoal(entity);
            }
            // The order is pushed before the cast is attempted, so even a failed cast leaves it on
            // the stack for a later step to stop.
            abilityOrders.ActiveOrderStack.Add(abilityOrder);
            UpdateAbilityOrdersExecutionState(entity, abilityOrders, AbilityOrdersExecutionState.ExecutingAbilityOrder);
            OnAbilityOrderStatusChanged(entity, abilityOrder, AbilityOrderStatus.Started);
            return TryCastOrGetInRange(entity, abilityOrder, abilityToCast, mEntityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool TryCastOrGetInRange(Entity<Sim> entity, AbilityOrder abilityOrder, Ability abilityToCast, EntityProcess<Sim, SimCreationPayload> entityProcess) {
            // A caster that lacks the ability cannot fulfil the order.
            if (abilityToCast == null)
            {
                abilityOrder.CompletedStatus = AbilityOrderFulfillmentStatus.AllFailure;
                return false;
            }

            // An ability busy with a cast takes the next one when it is done.
            AbilityStateFlags abilityState = abilityToCast.CurrentState.GetStateFlag();
            // The order stays active and is retried next step rather than failed.
            if (abilityState == AbilityStateFlags.Cast || abilityState == AbilityStateFlags.Activated)
            {
                return false;
            }

            Target<Sim> targetOutOfRange = TryGetClosestTargetOutOfAbilityRange(entity, abilityOrder, abilityToCast);
            if (targetOutOfRange.TargetIsValid)
            {
                // Out of range: an ability that gets in range to cast asks its caster to close the
                // distance and casts once in range (the order's targets, not yet valid, are what
                // the ability approaches); any other cannot be cast from here.
                if (abilityToCast.Attributes.GetInRangeToCast)
                {
                    abilityToCast.MostRecentCastInput.Clear();
                    abilityToCast.MostRecentCastInput.Setup(abilityOrder.Targets, mInventoryInvoiceScratchpad, abilityOrder.IssuingCommander, abilityOrder.AbilityOrderID);
                    SetGetInRange(entity, targetOutOfRange, abilityToCast, abilityOrder);
                }
                else
                {
                    abilityOrder.CompletedStatus = AbilityOrderFulfillmentStatus.AllFailure;
                }
                // False in both branches: with GetInRangeToCast the order waits; otherwise it has
                // already failed and is stopped next step.
                return false;
            }

            // In range: the order's targets become the ability's input, and the ability casts
            // with it once the activation checks (cooldown, lock, requirements, targets) pass.
            abilityToCast.MostRecentCastInput.Clear();
            abilityToCast.MostRecentCastInput.Setup(abilityOrder.Targets, mInventoryInvoiceScratchpad, abilityOrder.IssuingCommander, abilityOrder.AbilityOrderID);
            // A failure here fails the order outright instead of retrying it.
            if (!AbilitySimHelpers.ValidateAbility(mGameAttributes, abilityOrder.IssuingCommander, entity, abilityOrder.Targets, abilityToCast, AbilityRequirementsFilter.AllActivation, true))
            {
                abilityOrder.CompletedStatus = AbilityOrderFulfillmentStatus.AllFailure;
                return false;
            }

            // Copying into InUseCastInput makes OrderStartedForEntity true, so later steps stop
            // calling this method for the order.
            abilityToCast.MostRecentCastInput.MarkValid();
            abilityToCast.InUseCastInput.Clear();
            abilityToCast.InUseCastInput.Setup(abilityToCast.MostRecentCastInput);
            return true;
        }

        /// <summary>
        /// Asks the caster to get within the ability's range of the target; the order waits and is
        /// checked again each step until the caster is in range, or fails with the goal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetGetInRange(Entity<Sim> entity, Target<Sim> targetToGetInRangeOf, Ability abilityToCast, AbilityOrder abilityOrder) {
            // The caster closes the distance through a get-in-range goal with the ability's
            // range, unless it is already getting in range of that target (the goal running or
            // waiting to start).
            GoalsComponent goals = entity.GetComponent<GoalsComponent>();
            // Without a goals component nothing moves the caster; the order keeps waiting and is
            // checked again each step.
            if (goals == null)
            {
                return;
            }
            // Matching on the target prevents a new goal from being added every step while one for
            // the same target runs or waits.
            if (!(GoalsProcessor.GetCurrentGoal(entity) is GetInRangeGoal goal && goal.Target == targetToGetInRangeOf)
                && !goals.PendingGoalQueue.Any(pending => pending is GetInRangeGoal waiting && waiting.Target == targetToGetInRangeOf))
            {
                // The goal takes its range from the ability attributes' minimum and maximum.
                GoalsProcessor.AddGoal(entity, GetInRangeGoal.ReserveWithRange(targetToGetInRangeOf,
                    abilityToCast.Attributes.MinimumRange, abilityToCast.Attributes.MaximumRange, OnGetInRangeExiting(abilityOrder, abilityToCast)));
            }
        }

        /// <summary>
        /// A get-in-range goal that ends with the caster stopped out of range has failed, and so
        /// has its order (unless the order has ended and been reused meanwhile).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Action<Entity<Sim>, GoalResult> OnGetInRangeExiting(AbilityOrder abilityOrder, Ability abilityToCast) {
            // The ID is captured now because the pooled order object may be released and reused
            // under a new ID before the goal exits; the ID check below then ignores the stale
            // callback.
            ID<IAbilityOrderID> abilityOrderID = abilityOrder.AbilityOrderID;
            return (entity, result) =>
            {
                // Only an AutoExit counts, and only if some target is still out of range when the
                // goal ends; any other result, or an exit in range, leaves the order to cast on a
                // later step.
                if (result == GoalResult.AutoExit && abilityOrder.AbilityOrderID == abilityOrderID
                    && TryGetClosestTargetOutOfAbilityRange(entity, abilityOrder, abilityToCast).TargetIsValid)
                {
                    abilityOrder.CompletedStatus = AbilityOrderFulfillmentStatus.AllFailure;
                }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Target<Sim> TryGetClosestTargetOutOfAbilityRange(Entity<Sim> casterEntity, AbilityOrder abilityOrder, Ability abilityToCast) {
            // None when every target is in range (or the ability has no range limits).
            Target<Sim> closestTarget = Target<Sim>.None;
            Real closestDistanceSqr = Real.Zero;
            bool hasCasterPosition = casterEntity.TryGetComponent(out PositionComponent casterPosition);
            for (int i = 0; i < abilityOrder.Targets.Count; ++i)
            {
                Target<Sim> target = abilityOrder.Targets[i];
                if (AbilitySimHelpers.RangeRequirementsMet(casterEntity, target, abilityToCast.Attributes))
                {
                    continue;
                }

                // Targets without a position to measure come last.
                Real distanceSqr = Real.MaxValue;
                if (hasCasterPosition && target.TargetIsValid && (!target.UseTargetEntity || target.TargetEntity.HasComponent<PositionComponent>()))
                {
                    // Squared distance on the ground plane: the caster's 2D position against the
                    // target's X and Z.
                    distanceSqr = Vector2.SqrDistance(casterPosition.Position2, target.TargetPosition.XZ);
                }

                if (!closestTarget.TargetIsValid || distanceSqr < closestDistanceSqr)
                {
                    closestTarget = target;
                    closestDistanceSqr = distanceSqr;
                }
            }
            return closestTarget;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrderForEntity(Entity<Sim> entity, AbilityOrder abilityOrder, Ability abilityToCast, bool isLastActiveOrder) {
            AbilityOrdersComponent abilityOrders = entity.GetComponent<AbilityOrdersComponent>();
            // The stack is updated before the entity leaves the order, so the order's events and
            // callback run with the stack already changed.
            abilityOrders.ActiveOrderStack.Remove(abilityOrder);
            // Callers pass Count == 1 as read before the removal.
            if (isLastActiveOrder)
            {
                UpdateAbilityOrdersExecutionState(entity, abilityOrders, AbilityOrdersExecutionState.ExecutingAutomaticGoal);
                AssertCorrectDefaultGoalType(entity);
            }
            RemoveEntityFromOrder(entity, abilityOrder, AbilityOrderStatus.Stopped);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelOrderForEntity(Entity<Sim> entity, AbilityOrder abilityOrder, bool broadcastChanges = true) {
            AbilityOrdersComponent abilityOrders = entity.GetComponent<AbilityOrdersComponent>();
            abilityOrders.OrderQueue.Remove(abilityOrder);
            RemoveEntityFromOrder(entity, abilityOrder, AbilityOrderStatus.Cancelled, broadcastChanges);
            // The cleared event is posted only if this removal emptied the queue.
            if (broadcastChanges)
            {
                OnAbilityOrderQueueModified(entity, abilityOrders);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RemoveEntityFromOrder(Entity<Sim> entity, AbilityOrder abilityOrder, AbilityOrderStatus removalType, bool broadcastChanges = true) {
            abilityOrder.IssuedToEntities.Remove(entity);
            if (broadcastChanges)
            {
                // With broadcasts off, neither the transition event nor the fulfilled callback
                // runs for this entity.
                OnAbilityOrderStatusChanged(entity, abilityOrder, removalType);
            }
            // The order is shared by its activation group and goes back to the pool with the last
            // entity it was issued to.
            if (abilityOrder.IssuedToEntities.Count == 0)
            {
                ReleaseAbilityOrder(abilityOrder);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrders(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, bool canStopUninterruptibleAbilities = false) {
            // Newest first. An order whose ability is in a state its attributes mark uninterruptible
            // keeps running unless those may be stopped too.
            for (int i = abilityOrders.ActiveOrderStack.Count - 1; i >= 0; --i)
            {
                // Stopping an order runs its fulfilled callback, which may change the stack, so
                // the index is checked again before it is used.
                if (i >= abilityOrders.ActiveOrderStack.Count)
                {
                    continue;
                }
                AbilityOrder abilityOrder = abilityOrders.ActiveOrderStack[i];
                Ability abilityToCast = entity.GetAbilityMatchingAttributes(abilityOrder.Ability);
                if (canStopUninterruptibleAbilities || !IsUninterruptible(abilityToCast))
                {
                    StopActiveOrderForEntity(entity, abilityOrder, abilityToCast, abilityOrders.ActiveOrderStack.Count == 1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrder(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, ID<IAbilityOrderID> abilityOrderID, bool canStopUninterruptibleAbilities = false) {
            for (int i = abilityOrders.ActiveOrderStack.Count - 1; i >= 0; --i)
            {
                AbilityOrder abilityOrder = abilityOrders.ActiveOrderStack[i];
                if (abilityOrder.AbilityOrderID == abilityOrderID)
                {
                    Ability abilityToCast = entity.GetAbilityMatchingAttributes(abilityOrder.Ability);
                    if (canStopUninterruptibleAbilities || !IsUninterruptible(abilityToCast))
                    {
                        StopActiveOrderForEntity(entity, abilityOrder, abilityToCast, abilityOrders.ActiveOrderStack.Count == 1);
                    }
                    // Order IDs do not repeat, so the search ends at the first match, even when
                    // that order is kept for being uninterruptible.
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void StopActiveOrdersForAbility(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, AbilityAttributes abilityAttributes, bool canStopUninterruptibleAbilities = false) {
            for (int i = abilityOrders.ActiveOrderStack.Count - 1; i >= 0; --i)
            {
                AbilityOrder abilityOrder = abilityOrders.ActiveOrderStack[i];
                // Matched by attributes, so every active order for that ability is considered, not
                // just the first.
                if (abilityOrder.Ability == abilityAttributes)
                {
                    Ability abilityToCast = entity.GetAbilityMatchingAttributes(abilityOrder.Ability);
                    if (canStopUninterruptibleAbilities || !IsUninterruptible(abilityToCast))
                    {
                        StopActiveOrderForEntity(entity, abilityOrder, abilityToCast, abilityOrders.ActiveOrderStack.Count == 1);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ClearOrderQueue(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, bool broadcastChanges = true) {
            // The queue is walked from the end because each cancel removes its entry. On an
            // already empty queue, broadcasts on post nothing, while broadcasts off still post a
            // cleared event.
            for (int i = abilityOrders.OrderQueue.Count - 1; i >= 0; --i)
            {
                CancelOrderForEntity(entity, abilityOrders.OrderQueue[i], broadcastChanges);
            }
            // A clear that did not report each order reports the cleared queue once.
            if (!broadcastChanges)
            {
                OnAbilityOrderQueueModified(entity, abilityOrders);
            }
        }

        /// <summary>
        /// Whether the ability is in a state that its attributes mark uninterruptible.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool IsUninterruptible(Ability ability) {
            // A flag test: if UninterruptibleStateFlags held Cast and the ability were in Cast, it
            // would count as uninterruptible; a null ability or a null state counts as
            // interruptible.
            return ability != null
                && ability.CurrentState != null
                && (ability.Attributes.UninterruptibleStateFlags & ability.CurrentState.GetStateFlag()) != 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelQueuedOrderForAbilityOrderID(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, ID<IAbilityOrderID> abilityOrderID) {
            for (int i = 0; i < abilityOrders.OrderQueue.Count; ++i)
            {
                AbilityOrder abilityOrder = abilityOrders.OrderQueue[i];
                if (abilityOrder.AbilityOrderID == abilityOrderID)
                {
                    // Return at once: the cancel removed the entry, and no other queued order has
                    // this ID.
                    CancelOrderForEntity(entity, abilityOrder);
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CancelQueuedOrdersForAbility(Entity<Sim> entity, AbilityOrdersComponent abilityOrders, AbilityAttributes ability) {
            // Walked from the end because each cancel removes its entry.
            for (int i = abilityOrders.OrderQueue.Count - 1; i >= 0; --i)
            {
                AbilityOrder abilityOrder = abilityOrders.OrderQueue[i];
                if (abilityOrder.Ability == ability)
                {
                    CancelOrderForEntity(entity, abilityOrder);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReleaseAbilityOrder(AbilityOrder abilityOrder) {
            // The released event is posted with the ID before the order goes to its own Release.
            mEntityProcess.Post(AbilityOrderReleasedEvent.GetEvent(abilityOrder.AbilityOrderID));
            AbilityOrdersComponent.ReleaseAbilityOrder(abilityOrder);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnAbilityOrderStatusChanged(Entity<Sim> entity, AbilityOrder abilityOrder, AbilityOrderStatus toStatus) {
            // The ability side hears of every change of the order's status for this entity.
            mEntityProcess.Post(AbilityOrderTransitionEvent.GetEvent(
                entity,
                abilityOrder.AbilityOrderID,
                abilityOrder.Ability,
                abilityOrder.Targets.Count > 0 ? abilityOrder.Targets[0] : Target<Sim>.None,
                abilityOrder.ActivationGroupOwner,
                toStatus));

            // An order that ends for an entity tells its subscriber how: with the outcome the
            // ability side reported when it stopped, as interrupted otherwise.
            if (toStatus != AbilityOrderStatus.Cancelled && toStatus != AbilityOrderStatus.Stopped)
            {
                return;
            }
            AbilityOrderFulfillmentStatus fulfillmentStatus =
                toStatus == AbilityOrderStatus.Stopped && abilityOrder.CompletedStatus != AbilityOrderFulfillmentStatus.None
                    ? abilityOrder.CompletedStatus
                    : AbilityOrderFulfillmentStatus.Interrupted;
            // This runs once for each caster leaving the order, so the callback of an order shared
            // by three casters can run three times. Stopped with AllFailure reports AllFailure;
            // Stopped with None, or any Cancelled, reports Interrupted.
            abilityOrder.OnAbilityOrderFulfilled?.Invoke(fulfillmentStatus, abilityOrder.Ability);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnAbilityOrderQueueModified(Entity<Sim> entity, AbilityOrdersComponent abilityOrders) {
            // A queue left empty is announced.
            if (abilityOrders.OrderQueue.Count == 0)
            {
                mEntityProcess.Post(AbilityOrderQueueClearedEvent.GetEvent(entity));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("FEATURE_ENTITY_DEBUG_MENU")]
        void OnAbilityOrdersExecutionStateChanged(Entity<Sim> entity, AbilityOrdersExecutionState toState) {
            // Compiled in only with FEATURE_ENTITY_DEBUG_MENU; in other builds, calls to this
            // method are removed along with their arguments.
            System.Diagnostics.Debug.WriteLine($"{sAbilityOrdersLabel}: {entity} is now {toState}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        void AssertEntityIsExecutingAutomaticGoal(Entity<Sim> entity) {
            AbilityOrdersComponent abilityOrders = entity.GetComponent<AbilityOrdersComponent>();
            // An entity without the component passes.
            Assert.True(abilityOrders == null || abilityOrders.ExecutionState == AbilityOrdersExecutionState.ExecutingAutomaticGoal,
                "{0} with no active order should be executing its automatic goal.", entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        void AssertCorrectDefaultGoalType(Entity<Sim> entity) {
            if (sSkipAssertDefaultGoalTypes)
            {
                return;
            }
            // The entity's default goal is of the type its ability orders' default goal provider
            // makes.
            GoalsComponent goals = entity.GetComponent<GoalsComponent>();
            GoalProvider defaultGoalProvider = entity.GetComponent<AbilityOrdersComponent>()?.Attributes.DefaultGoal;
            if (goals?.DefaultGoal == null || defaultGoalProvider == null)
            {
                return;
            }
            Type providerType = defaultGoalProvider.GetType();
            // Walks up the base types to the GoalProvider<T> that the provider derives from; if
            // none is found, the check passes.
            while (providerType != null && !(providerType.IsGenericType && providerType.GetGenericTypeDefinition() == typeof(GoalProvider<>)))
            {
                providerType = providerType.BaseType;
            }
            Assert.True(providerType == null || providerType.GetGenericArguments()[0].IsInstanceOfType(goals.DefaultGoal),
                "{0} has a default goal of another type than its ability orders name.", entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        void AssertNoActiveGoalsOnOrderDequeue(Entity<Sim> entity, AbilityOrder currentOrder) {
            // An order taken from the queue starts from an entity running none of its goals.
            GoalsComponent goals = entity.GetComponent<GoalsComponent>();
            // An entity without goals passes.
            Assert.True(goals == null || goals.ActiveGoalStack.Count == 0,
                "{0} still runs goals when order {1} is dequeued.", entity, currentOrder.AbilityOrderID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityExecutingLastOrder(Entity<Sim> entity) {
            // Running an order with none queued behind it.
            return entity.TryGetComponent(out AbilityOrdersComponent abilityOrders)
                && abilityOrders.ActiveOrderStack.Count > 0
                && abilityOrders.OrderQueue.Count == 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EntityStuckTryingToReachAPosition(Entity<Sim> entity) {
            // Stuck: its current order waits for the caster to get in range of a target, and no
            // goal is moving the caster there.
            if (!entity.TryGetComponent(out AbilityOrdersComponent abilityOrders) || abilityOrders.ActiveOrderStack.Count == 0)
            {
                return false;
            }
            // The current order is the top of the active stack.
            AbilityOrder currentOrder = abilityOrders.ActiveOrderStack[abilityOrders.ActiveOrderStack.Count - 1];
            Ability ability = entity.GetAbilityMatchingAttributes(currentOrder.Ability);
            // A caster that lacks the ability, or whose ability already casts this order, is not
            // stuck.
            if (ability == null || (ability.InUseCastInput.IsValid && ability.InUseCastInput.AbilityOrderID == currentOrder.AbilityOrderID))
            {
                return false;
            }
            // Stuck only if some target is still out of range and no goal is current.
            return TryGetClosestTargetOutOfAbilityRange(entity, currentOrder, ability).TargetIsValid
                && GoalsProcessor.GetCurrentGoal(entity) == null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service) {
            // ValidateAbility receives this value; it is null before binding and after Unbind.
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service) {
            mGameAttributes = null;
        }
    }
}
