/*
 * Turns the trickle entries of entities into timed inventory transactions. OnInitialize registers
 * the component pool, the two event handlers and the state pool. An attach event then reserves a
 * TrickleComponent with one TrickleState per entry, and the entity's Shutdown stage hands the
 * states back. On each step, ProcessTrickle advances every state by the tick length bound from the
 * frame controller. Once a state's interval has passed, it queues one transaction per target
 * entity through StoreHelper, and StoreProcessor then applies them.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TrickleProcessor
        : SimProcessorBase, IUse<IFrameController>
    {
        // Pool sized to one state per trickle entry for a few dozen trickling entities, growing by
        // half that when exhausted.
        private const int kTrickleStateCount = 64;

        /// <summary>
        /// Seconds per tick, set in Bind: at 20 ticks per second it is 0.05.
        /// </summary>
        private Real mDeltaTime;

        /// <summary>
        /// Owned by this instance, unlike the static inventory and queue pools; it is created in
        /// OnInitialize and cleared in OnShutdown.
        /// </summary>
        private StackPool<TrickleState> mTrickleStatePool;

        /// <summary>
        /// Reused by every trickle to collect targets without allocating, and cleared before each
        /// fill.
        /// </summary>
        private readonly Collection<Entity<Sim>> mCommandersScratchpad;

        // ReSharper disable once InconsistentNaming
        private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessTrickleDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrickleProcessor()
        {
            mCommandersScratchpad = new Collection<Entity<Sim>>();
            // Cached once so that the per-step query does not convert the method group into a new
            // delegate each time.
            mProcessTrickleDelegate = ProcessTrickle;
        }

        #region Chain-related Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            TrickleComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            entityProcess.AddHandler<AttachTrickleComponentEvent>(AttachTrickleComponentEventHandler);
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);

            InitializeTrickleStatePool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<AttachTrickleComponentEvent>(AttachTrickleComponentEventHandler);
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);

            ShutdownTrickleStatePool();
            TrickleComponent.ShutdownPooledComponentID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            // Every trickle in this step moves by the same time slice (bound from the frame rate).
            entityProcess.EntitySystem.Query().HasAll<TrickleComponent>().Do(mProcessTrickleDelegate, consistencyRecord);
        }

        // ReSharper disable once UnusedVariable
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTrickle(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            TrickleComponent trickleComponent = entity.Get<TrickleComponent>();
            // Looked up once per entity and shared by all of its trickles, both for choosing
            // targets and as the source commander of each transaction.
            Entity<Sim> trickleEntityCommander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);

            for (int trickleIndex = 0; trickleIndex < trickleComponent.TrickleStates.Count; ++trickleIndex)
            {
                TrickleState trickleState = trickleComponent.TrickleStates[trickleIndex];
                TrickleAttributes trickleAttributes = trickleState.Attributes;

                // Time since the last trickle. A state starts one interval in, so the first
                // trickle comes on the first step; later ones every IntervalLength seconds (every
                // step when it is zero).
                Real elapsedTime = trickleState.ElapsedTime + mDeltaTime;
                // With an interval of 1 and a tick of 0.25, a fresh state holds 1 and reaches 1.25
                // on step 1, so it fires with 0.25 left over. It fires again on step 4, when the
                // sum reaches exactly 1, and then on every fourth step after that.
                if (elapsedTime < trickleAttributes.IntervalLength)
                {
                    trickleState.ElapsedTime = elapsedTime;
                    continue;
                }

                // The overshoot is kept instead of reset to zero so the schedule does not drift. A
                // state fires at most once per step, so with an interval shorter than the tick the
                // surplus keeps growing and the state fires every step.
                trickleState.ElapsedTime = elapsedTime - trickleAttributes.IntervalLength;

                mCommandersScratchpad.Clear();
                // An empty result, such as one caused by an invalid commander, means no
                // transaction for this interval, but the elapsed time is still used up.
                GetTargetCollectionForTrickleTargetType(entity, trickleEntityCommander, trickleAttributes.TargetType, mCommandersScratchpad);

                // Add (or remove, or set) the amount in the receiving inventory; the store's owner
                // applies it.
                var inventoryID = trickleAttributes.InventoryType.Value;
                for (int commanderIndex = 0; commanderIndex < mCommandersScratchpad.Count; ++commanderIndex)
                {
                    // Built once per target so that each target gets its own ID. The trickling
                    // entity and its commander are recorded as the source.
                    var transaction = new Transaction<Sim>(inventoryID, (Real)trickleAttributes.Amount, trickleAttributes.Operator, entity, trickleEntityCommander);
                    StoreHelper<Sim>.AddTransactionToInventory(mCommandersScratchpad[commanderIndex], transaction);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeTrickleStatePool()
        {
            System.Func<TrickleState> trickleStateAllocator = () =>
            {
                return new TrickleState();
            };

            // Starts with 64 states and grows by 32 whenever it runs out.
            mTrickleStatePool = new StackPool<TrickleState>(
                "TrickleProcessor.mTrickleStatePool",
                trickleStateAllocator,
                kTrickleStateCount,
                kTrickleStateCount / 2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShutdownTrickleStatePool()
        {
            mTrickleStatePool.Clear();
            mTrickleStatePool = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TrickleState ReserveTrickleState(TrickleAttributes attribute)
        {
            var trickleState = mTrickleStatePool.Reserve();
            trickleState.Attributes = attribute;
            // Both fields are written on every reserve, so a state's previous use never affects
            // its timing.
            trickleState.ElapsedTime = attribute.IntervalLength;
            return trickleState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseTrickleState(TrickleState trickleState)
        {
            // Drops the attributes reference so that a pooled state holds none.
            trickleState.Attributes = null;
            trickleState.ElapsedTime = Real.Zero;
            mTrickleStatePool.Release(trickleState);
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Bind(IFrameController service)
        {
            // Every trickle on every step uses this fixed slice; it changes only when Bind runs
            // again.
            mDeltaTime = Real.One / service.TicksPerSecond;
        }

        /// <summary>
        /// Leaves mDeltaTime at its last value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Unbind(IFrameController service)
        {
        }

        #region Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachTrickleComponentEventHandler(AttachTrickleComponentEvent ev)
        {
            Entity<Sim> entity = ev.EntityToAdd;
            // Reserved from the component's pool. The states are added in entry order before the
            // component is attached, so the component is complete when it is attached.
            TrickleComponent trickleComponent = TrickleComponent.Reserve();
            foreach (TrickleAttributes trickleAttributes in ev.Attributes.TrickleEntries)
            {
                TrickleState trickleState = ReserveTrickleState(trickleAttributes);
                trickleComponent.TrickleStates.Add(trickleState);
            }

            entity.AttachComponent(trickleComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // States are reclaimed when the entity reaches the Shutdown stage; every other stage is
            // ignored.
            if (ev.NewStage != EntityLifetimeStage.Shutdown)
            {
                return;
            }

            Entity<Sim> entity = ev.UpdatedEntity;
            TrickleComponent trickleComponent;
            // Entities that were never given trickles have nothing to release.
            if (!entity.TryGet(out trickleComponent))
            {
                return;
            }

            // The states go back to the pool but stay listed in TrickleStates; the list itself is
            // emptied by TrickleComponent.OnPoolObjectReleased.
            for (int trickleIndex = 0; trickleIndex < trickleComponent.TrickleStates.Count; ++trickleIndex)
            {
                TrickleState trickleState = trickleComponent.TrickleStates[trickleIndex];
                ReleaseTrickleState(trickleState);
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetTargetCollectionForTrickleTargetType(
            Entity<Sim> trickleEntity,
            Entity<Sim> trickleEntityCommander,
            TrickleTargetType trickleTargetType,
            Collection<Entity<Sim>> targetEntityCollection)
        {
            // Appends to the collection it is given without clearing it; ProcessTrickle clears it
            // beforehand.
            switch (trickleTargetType)
            {
                case TrickleTargetType.Caster:
                    targetEntityCollection.Add(trickleEntity);
                    break;

                case TrickleTargetType.CasterCommander:
                    // Without a valid commander nothing is added, so the trickle has no target on
                    // this step.
                    if (trickleEntityCommander.IsValid)
                    {
                        targetEntityCollection.Add(trickleEntityCommander);
                    }
                    break;

                // The commander first, then every commander it counts as friendly.
                case TrickleTargetType.CasterCommanderAndAllAllies:
                    if (trickleEntityCommander.IsValid)
                    {
                        targetEntityCollection.Add(trickleEntityCommander);
                        foreach (Entity<Sim> commander in CommanderRelationCollection<Sim>.AllCommanders)
                        {
                            // The commander was already added above, and IsFriendlyOrSelf would
                            // accept it again, so it is skipped here to avoid a duplicate target
                            // that would receive the amount twice.
                            if (commander != trickleEntityCommander && trickleEntityCommander.IsFriendlyOrSelf(commander))
                            {
                                targetEntityCollection.Add(commander);
                            }
                        }
                    }
                    break;

                default:
                    // Leaves the collection empty, so no transactions are queued for this trickle.
                    K.AssertFailMsg("Unhandled trickle target type!");
                    break;
            }
        }
    }
}
