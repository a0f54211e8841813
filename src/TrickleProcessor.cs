using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class TrickleProcessor
        : SimProcessorBase
    {
        private static readonly Name sElapsedTimeLabel = new Name("ElapsedTimeInSeconds");

        private Real mDeltaTime;

        private SimRequirementValidator mRequirementValidator;

        private StackPool<TrickleState> mTrickleStatePool;

        private readonly Collection<Entity<Sim>> mCommandersScratchpad;

        // ReSharper disable once InconsistentNaming
        private readonly System.Action<Entity<Sim>, IConsistencyRecord> mProcessTrickleDelegate;

        #region Chain-related Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mRequirementValidator = Sim<SimContext>.Instance.Simulation.RequirementValidator;

            mEventBroadcaster.RegisterGlobalListener<AttachTrickleComponentEvent, TrickleProcessor>(AttachTrickleComponentEventHandler);
            mEventBroadcaster.RegisterGlobalListener<EntityLifetimeStageEvent<Sim>, TrickleProcessor>(EntityLifetimeStageEventHandler);

            InitializeTrickleStatePool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEventBroadcaster.UnregisterGlobalListener<AttachTrickleComponentEvent, TrickleProcessor>(AttachTrickleComponentEventHandler);
            mEventBroadcaster.UnregisterGlobalListener<EntityLifetimeStageEvent<Sim>, TrickleProcessor>(EntityLifetimeStageEventHandler);

            ShutdownTrickleStatePool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(
            EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            // Read once per step, so every trickle in this step moves by the same time slice.
            mDeltaTime = Segment.TimeStepInSeconds;

            var simulation = (Simulation<SimContext>)entityProcess.ISimulation;
            var activeEntitySystem = simulation.ActiveEntitySystem;
            activeEntitySystem.IterateWithComponent(mProcessTrickleDelegate, entityProcess, consistencyRecord);
        }

        // ReSharper disable once UnusedVariable
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTrickle(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            TrickleComponent trickleComponent = entity.Get<TrickleComponent>();

            for (int trickleIndex = 0; trickleIndex < trickleComponent.TrickleStates.Count; ++trickleIndex)
            {
                TrickleState trickleState = trickleComponent.TrickleStates[trickleIndex];
                TrickleAttributes trickleAttributes = trickleState.TrickleAttributes;
                Entity<Sim> trickleEntityCommander = trickleState.Commander;

                // The scratchpad is shared by all trickles and refilled for each state.
                mCommandersScratchpad.Clear();
                GetTargetCollectionForTrickleTargetType(entity, trickleEntityCommander, trickleAttributes.TargetType, mCommandersScratchpad);
                for (int commanderIndex = 0; commanderIndex < mCommandersScratchpad.Count; ++commanderIndex)
                {
                    Entity<Sim> trickleEntity = mCommandersScratchpad[commanderIndex];

                    // Calculate how much has trickled since the last update.
                    Real trickleAccumulator = trickleState.Accumulator;

                    Real trickleLimit = trickleAttributes.Amount;
                    Real trickleSpeed = trickleAttributes.Speed;
                    // Room left under the limit. When the limit is zero this value is only used in
                    // the test below.
                    Real trickleAmount = trickleLimit - trickleAccumulator;

                    // Only calculate the trickleAmount if we're below the trickle limit, or if there is no trickle limit set.
                    if (trickleLimit == Real.Zero || trickleAmount > Real.Zero)
                    {
                        trickleAmount = mDeltaTime * trickleSpeed;
                    }
                    else
                    {
                        K.AssertMsg(trickleAmount <= Real.Zero, "trickleAmount is in an unexpected state!");
                        // Once the limit is used up, the remaining targets of this state are
                        // skipped for this step.
                        break;
                    }

                    // Update the accumulator indicating how much has trickled over time towards the limit (if any).
                    Real newAccumulator = trickleAccumulator + trickleAmount;
                    trickleState.Accumulator = newAccumulator;

                    // If there is a trickle limit, but we have exceeded just now, we should adjust the
                    // offending last trickle to reach, but not exceed the trickle limit.
                    if (trickleLimit != Real.Zero && newAccumulator > trickleLimit)
                    {
                        // Trims the last step to land exactly on the limit. With a limit of 10, an
                        // accumulator of 9 and a step of 3, the amount becomes 2.
                        trickleAmount -= newAccumulator - trickleLimit;
                    }

                    // Add (or remove) the given amount of the transaction to the receiving entity.
                    TransactionOperator transactionOperator = trickleAmount > Real.Zero ? TransactionOperator.Append : TransactionOperator.Remove;

                    var inventoryID = trickleAttributes.InventoryID;
                    var transaction = new Transaction<Sim>(inventoryID, trickleAmount.Abs(), transactionOperator, entity, trickleEntityCommander);

                    // This clears the collection the outer loop is reading, so the loop ends after
                    // the first target.
                    mCommandersScratchpad.Clear();
                    AddTransactionToTrickleTarget(entity, trickleEntityCommander, transaction, trickleAttributes.TargetType);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeTrickleStatePool()
        {
            ReservableAllocator<TrickleState> trickleStateAllocator = () =>
            {
                return new TrickleState();
            };

            // Pool sized to one state per trickle attribute per map slot, growing by half that
            // when exhausted.
            const int kTrickleStateCount = GlobalSimulationInitializer.kNumberOfTrickleAttributes * GlobalSimulationInitializer.kNumberOfMapSlots;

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
            var trickleState = (TrickleState)mTrickleStatePool.Reserve();
            trickleState.OnReserve(attribute);
            return trickleState;
        }

        /// <summary>
        /// The state is reset before it goes back to the pool, so a later reserve starts fresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseTrickleState(TrickleState trickleState)
        {
            trickleState.Release();
            mTrickleStatePool.Release(trickleState);
        }
        #endregion

        #region Event Handlers
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachTrickleComponentEventHandler(AttachTrickleComponentEvent ev)
        {
            // Each attach takes a new component and new states from their pools, one state per
            // trickle attribute.
            Entity<Sim> entity = ev.Receiver;
            PoolManager componentPools = Sim<SimContext>.Instance.Simulation.Pool;
            TrickleComponent trickleComponent = componentPools.ReserveComponent<TrickleComponent>();
            foreach (TrickleAttributes trickleAttributes in ev.TrickleAttributes)
            {
                TrickleState trickleState = ReserveTrickleState(trickleAttributes);
                trickleComponent.TrickleStates.Add(trickleState);
            }

            entity.AttachComponent(trickleComponent, componentPools);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // States are reclaimed when the entity reaches the Reserve stage; every other stage is
            // ignored.
            if (ev.LifetimeStage != EntityLifetimeStage.Reserve)
            {
                return;
            }

            Entity<Sim> entity = ev.Entity;
            TrickleComponent trickleComponent;
            if (!entity.TryGet(out trickleComponent))
            {
                return;
            }

            for (int trickleIndex = 0; trickleIndex < trickleComponent.TrickleStates.Count; ++trickleIndex)
            {
                TrickleState trickleState = trickleComponent.TrickleStates[trickleIndex];
                ReleaseTrickleState(trickleState);
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddTransactionToTrickleTarget(Entity<Sim> trickleEntity, Entity<Sim> trickleEntityCommander, Transaction<Sim> transaction, TrickleTargetType trickleTargetType)
        {
            switch (trickleTargetType)
            {
                case TrickleTargetType.Self:
                    Store<Sim> store;
                    // Self targets the commander, not the trickling entity, and only while the
                    // commander is reserved.
                    if (trickleEntityCommander.HasBeenReserved && trickleEntityCommander.TryGet(out store))
                    {
                        store.TransactionManager.AddTransaction(transaction);
                        return;
                    }
                    break;

                case TrickleTargetType.EntityCommanderSubEntities:

                    foreach (Entity<Sim> unit in trickleEntityCommander.Get<SubSimulationComponent>())
                    {
                        // The trickling entity never receives its own sub-entity trickle.
                        if (unit == trickleEntity)
                        {
                            continue;
                        }

                        if (unit.TryGet(out store))
                        {
                            store.TransactionManager.AddTransaction(transaction);
                        }
                    }

                    break;

                // Every commander known to the requirement validator receives the same
                // transaction, including its ID.
                case TrickleTargetType.AllCommanders:
                {
                    foreach (Entity<Sim> commander in mRequirementValidator.Commanders)
                    {
                        if (commander.TryGet(out store))
                        {
                            store.TransactionManager.AddTransaction(transaction);
                        }
                    }
                }
                    break;

                default:
                    K.AssertFailMsg("Unhandled trickle target type!");
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetTargetCollectionForTrickleTargetType(
            Entity<Sim> trickleEntity,
            Entity<Sim> trickleEntityCommander,
            TrickleTargetType trickleTargetType,
            Collection<Entity<Sim>> targetEntityCollection)
        {
            switch (trickleTargetType)
            {
                case TrickleTargetType.Self:
                    // Mirrors the Self case of AddTransactionToTrickleTarget, so the target list
                    // and the delivery use the same condition.
                    if (trickleEntityCommander.HasBeenReserved)
                    {
                        targetEntityCollection.Add(trickleEntityCommander);
                    }
                    break;

                case TrickleTargetType.EntityCommanderSubEntities:
                    targetEntityCollection.AddRange(trickleEntityCommander.Get<SubSimulationComponent>().Population);
                    break;

                case TrickleTargetType.AllCommanders:
                {
                    targetEntityCollection.AddRange(mRequirementValidator.Commanders);
                }
                    break;

                default:
                    K.AssertFailMsg("Unhandled trickle target type!");
                    break;
            }
        }
    }
}
