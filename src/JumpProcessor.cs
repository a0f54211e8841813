using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Extensions;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Extensions;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// <para>
    /// This class pseudo-processes all available Entities who contain a <see cref="JumpComponent"/>
    /// and determines whether they should be able to Jump or not when a valid JumpRequest has been submitted. 
    /// While movement of all available Entities may be processed within the DoProcess
    /// call of this class, real processing of a Jump starts and ends within
    /// the individual <see cref="JumpStateBase"/> classes. This class is responsible for performing all state 
    /// transition operations on any provided Entity's Jump.
    /// </para>
    /// </summary>
    public sealed class JumpProcessor : SimProcessorBase,
        IUse<PoolConfigProvider>,
        IUse<GameAttributes>,
        IUse<GroupPositionAdjuster>
    {
        // the current state string label of the state cached within the jump component of the transitioning entity
        private static readonly Name sCurrentStateLabel = new Name("CurrentState");
        // the current target string label
        private static readonly Name sTargetLabel = new Name("CurrentTarget");

        // The entity process used to determine what entities are to be jumping.
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        // Used to primitively determine the deviation of game frame time and real time.
        private readonly Real mDeltaTime;
        // Ths pools reserving all jumping states
        private PoolManager mJumpStatePools;
        // Queues up Entities for processing
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessJumpingEntitiesDelegate;
        // the asset containing the pool definitions, which in this case includes pool sizes for each jump state
        private PoolConfigProvider mPoolConfigProvider;
        // the asset incluidng various asset assignments, which includes the wall tag and wall spatial dimensions
        private GameAttributes mGameAttributes;
        // the service that provides access to group formation position adjustments for dynamic obstructions
        private GroupPositionAdjuster mGroupPositionAdjuster;
        /// <see cref="IUse{T}.Bind(T)"/>
        void IUse<PoolConfigProvider>.Bind(PoolConfigProvider service) => mPoolConfigProvider = service;
        /// <see cref="IUse{T}.Unbind(T)"/>
        void IUse<PoolConfigProvider>.Unbind(PoolConfigProvider service) => mPoolConfigProvider = null;
        /// <see cref="IUse{T}.Bind(T)"/>
        void IUse<GameAttributes>.Bind(GameAttributes service) => mGameAttributes = service;
        /// <see cref="IUse{T}.Unbind(T)"/>
        void IUse<GameAttributes>.Unbind(GameAttributes service) => mGameAttributes = null;
        /// <see cref="IUse{T}.Bind(T)"/>
        public void Bind(GroupPositionAdjuster service) => mGroupPositionAdjuster = service;
        /// <see cref="IUse{T}.Unbind(T)"/>
        public void Unbind(GroupPositionAdjuster service) => mGroupPositionAdjuster = null;

        /// <summary>
        /// Creates the processor and prepares the delegate used to process jumping entities.
        /// </summary>
        public JumpProcessor()
        {
            // The delegate is created once here so DoProcess can pass it every tick without
            // allocating a new one.
            mProcessJumpingEntitiesDelegate = ProcessJumpingEntities;
        }

        /// <see cref="IProcessor.OnInitialize"/>
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Subscriptions are mirrored one-to-one in OnShutdown; add or remove them in both
            // places.
            mEntityProcess = entityProcess;
            mEntityProcess.Subscribe(EntityEvent.LifetimeStage, EntityLifetimeStageEventHandler);
            mEntityProcess.Subscribe(EntityEvent.MapCollision, EntityMapCollisionEventHandler);
            mEntityProcess.Subscribe(JumpRequestEvent.TypeId, JumpRequestEventHandler);
            mEntityProcess.Subscribe(JumpLaunchedEvent.TypeId, JumpLaunchedEventHandler);
            mEntityProcess.Subscribe(JumpApexReachedEvent.TypeId, JumpApexReachedEventHandler);
            mEntityProcess.Subscribe(JumpLandedEvent.TypeId, JumpLandedEventHandler);
            mEntityProcess.Subscribe(JumpCompletedEvent.TypeId, JumpCompletedEventHandler);

            // The pool provider must be bound before initialisation, as its pools are read here.
            mJumpStatePools = mPoolConfigProvider.JumpStatePools;
        }

        /// <see cref="IProcessor.OnShutdown"/>
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess.Unsubscribe(EntityEvent.LifetimeStage, EntityLifetimeStageEventHandler);
            mEntityProcess.Unsubscribe(EntityEvent.MapCollision, EntityMapCollisionEventHandler);
            mEntityProcess.Unsubscribe(JumpRequestEvent.TypeId, JumpRequestEventHandler);
            mEntityProcess.Unsubscribe(JumpLaunchedEvent.TypeId, JumpLaunchedEventHandler);
            mEntityProcess.Unsubscribe(JumpApexReachedEvent.TypeId, JumpApexReachedEventHandler);
            mEntityProcess.Unsubscribe(JumpLandedEvent.TypeId, JumpLandedEventHandler);
            mEntityProcess.Unsubscribe(JumpCompletedEvent.TypeId, JumpCompletedEventHandler);

            // Dropped on shutdown so no state pool is touched after the processor stops.
            mJumpStatePools = null;
        }

        /// <see cref="SimProcessorBase.DoProcess(EntityProcess{Sim, SimCreationPayload}, IConsistencyRecord)"/>
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Only entities with both a jump and a buff component are stepped.
            entityProcess.EntitiesWith<JumpComponent, BuffComponent>(mProcessJumpingEntitiesDelegate, consistencyRecord);
        }

        /// <summary>
        /// Processes jumping entities and checks whether they can proceed in their jumping state or not depending on
        /// whether their movement will collide with any obstructions or not. If no collisions are detected, the jump 
        /// will complete successfully, otherwise the current jump will transition into the next applicable jumping state.
        /// </summary>
        /// <param name="jumpingEntity">The <see cref="Entity"/> who is jumping.</param>
        /// <param name="consistencyRecord">The consistency record of the current processing pass.</param>
        private void ProcessJumpingEntities(Entity<Sim> jumpingEntity, IConsistencyRecord consistencyRecord)
        {
            JumpComponent jumpComponent = jumpingEntity.Components.Get<JumpComponent>();
            JumpStateBase currentState = jumpComponent.CurrentState;

            // The pipeline collection is pooled with capacity two and returned when the using
            // block ends.
            using (var jumpEntityPipeline = Pool.BorrowCollection<IEntityPipelineSegment<Sim>>(2))
            {
                var pipelineCollection = jumpEntityPipeline.Value;

                pipelineCollection.Enqueue(new RuleApplicatorPipelineSegment(jumpingEntity));

                // Each tick starts with a full delta of time and a cleared break flag; states end
                // the loop by setting BreakProcessingForTick.
                jumpComponent.ProcessorTimeRemainingForTick = this.mDeltaTime;
                jumpComponent.BreakProcessingForTick = false;

                // Several states may run in one tick: the loop keeps transitioning until a state
                // sets the break flag or returns null.
                while (!jumpComponent.BreakProcessingForTick)
                {
                    var jumpStatePayload = new JumpStatePayload(jumpComponent, this.Services.Require<IEventBroadcaster>(), mJumpStatePools, mGameAttributes);
                    // currentState is read from the component once before the loop, so a null
                    // CurrentState here would throw.
                    JumpStateBase nextState = currentState.OnTickState(jumpingEntity, jumpStatePayload);

                    //NOTE: Potentially restructure, but this code is used to prevent the object from transitioning when the state is null.
                    if (nextState == null)
                    {
                        // A null next state leaves the entity in its current state with no exit or
                        // enter calls.
                        return;
                    }

                    TransitionStates(jumpingEntity, jumpComponent, currentState, nextState, jumpStatePayload);

                    // update for next loop
                    currentState = nextState;
                }
            }
        }

        /// <summary>
        /// Handles the state updating operations set by the <see cref="JumpStateBase"/> classes.
        /// </summary>
        /// <param name="fromState">The current <see cref="JumpStateBase"/>.</param>
        /// <param name="toState">The transitioning <see cref="JumpStateBase"/>.</param>
        private void TransitionStates(Entity<Sim> jumpingEntity, JumpComponent jumpComponent, JumpStateBase fromState, JumpStateBase toState, JumpStatePayload payload)
        {
            // A state returning itself causes no exit, enter or movement-state changes.
            if (fromState != toState)
            {
                if (fromState != null)
                {
                    // fromState is exited first, then movement states are reconciled against the
                    // jump's velocity configuration.
                    var vicDataContainer = jumpComponent.JumpActionProvider.VelocityIntegratorData;

                    fromState.OnStateExit(jumpingEntity, payload);

                    // begin tracking exclusive state support data for state identifiers
                    mGameAttributes.AffectorsAsset.TryGetValue(vicDataContainer.ExclusiveActiveVelocityModifierSettings.ActiveVelocityModifierStateID,
                    out var exclusiveActiveMovementStateIdentifier);
                    // Each individual velocity state is dropped; if any was active, the exclusive
                    // state is not re-applied.
                    var exclusiveStateIdentifiers = vicDataContainer.AllIndividualVelocityStateTags;
                    // end tracking exclusive state support data for state identifiers

                    // track whether to update the exclusive active movement state
                    var shouldUpdateExclusiveActiveMovementState = true;

                    for (var i = 0; i < exclusiveStateIdentifiers.Length; i++)
                    {
                        var velocityStateIdentifier = exclusiveStateIdentifiers[i];
                        // wait to remove the exclusive state first so that we can remove the state in comparison with the other states first.
                        if (velocityStateIdentifier == exclusiveActiveMovementStateIdentifier) continue;

                        if (jumpingEntity.ContainsState(velocityStateIdentifier))
                        {
                            jumpingEntity.RemoveState(velocityStateIdentifier);
                            shouldUpdateExclusiveActiveMovementState = false;
                        }
                    }
                    // remove the exclusive movement state now
                    if (jumpingEntity.ContainsState(exclusiveActiveMovementStateIdentifier))
                    {
                        jumpingEntity.RemoveState(exclusiveActiveMovementStateIdentifier);
                    }

                    // Re-applied only when none of the individual velocity states was found
                    // active.
                    if (shouldUpdateExclusiveActiveMovementState)
                    {
                        jumpingEntity.SetState(exclusiveActiveMovementStateIdentifier);
                    }

                    // Leaving to a null state ends the jump and removes its component.
                    if (toState == null)
                    {
                        ShutdownState(jumpComponent, jumpingEntity);
                    }
                }

                if (toState != null)
                {
                    // The jumping tag marks an active jump; ShutdownState uses it to decide
                    // whether trigger records need releasing.
                    if (jumpingEntity.IsTaggedBy<JumpingTag>() == false)
                        jumpingEntity.SetTag<JumpingTag>();

                    toState.OnStateEnter(jumpingEntity, payload);

                    // States that carry a stateful trigger register a record, which the
                    // stage-event handlers later advance.
                    if (toState.StatefulEventTrigger != null)
                    {
                        jumpComponent.ActiveStatefulEventTriggers.Add(StatefulEventTriggerActionRecord<JumpStatefulEventTrigger, JumpTriggerEventID>.GetInstance(toState.StatefulEventTrigger));
                    }

                    var vicDataContainer = jumpComponent.JumpActionProvider.VelocityIntegratorData;

                    // begin tracking exclusive state support data for state identifiers
                    mGameAttributes.AffectorsAsset.TryGetValue(vicDataContainer.ExclusiveActiveVelocityModifierSettings.ActiveVelocityModifierStateID,
                    out var exclusiveActiveMovementStateIdentifier);
                    var candidateMovementStateIdentifier = toState.SubscribedVelocityState;
                    // end tracking exclusive state support data for state identifiers

                    var candidateMovementStateAlreadyActive = jumpingEntity.ContainsState(candidateMovementStateIdentifier);
                    // remove the exclusive state first so that we can determine whether to apply the exclusive state after operating on all other states.
                    var exclusiveMovementStateAlreadyActive = jumpingEntity.ContainsState(exclusiveActiveMovementStateIdentifier);
                    // The exclusive state is removed first; whether it returns is decided after
                    // the loop from the two flags taken just above.
                    jumpingEntity.RemoveState(exclusiveActiveMovementStateIdentifier);

                    var exclusiveStateIDs = vicDataContainer.AllIndividualVelocityStateTags;
                    // Only the subscribed velocity state survives, and it is set just when it was
                    // not already active; every other state is removed.
                    for (var i = 0; i < exclusiveStateIDs.Length; i++)
                    {
                        var velocityStateIdentifier = exclusiveStateIDs[i];
                        if (candidateMovementStateAlreadyActive == false && velocityStateIdentifier.Value == candidateMovementStateIdentifier)
                        {
                            jumpingEntity.SetState(candidateMovementStateIdentifier);
                        }
                        else
                        {
                            jumpingEntity.RemoveState(velocityStateIdentifier);
                        }
                    }

                    // If the candidate or the exclusive state was already active, the exclusive
                    // state is set again.
                    if (candidateMovementStateAlreadyActive || exclusiveMovementStateAlreadyActive /*If there's already an exclusive then the last state (which is the exclusive Jump State) will have already been removed*/)
                    {
                        jumpingEntity.SetState(exclusiveActiveMovementStateIdentifier);
                    }
                }
            }
        }

        /// <see cref="EntityLifetimeStageEvent{Sim}"/>
        // NOTE: Be vary of direct use of services here when defining event handlers with the EventProcess class.
        // The moment this code ends up starting to alter the state of the pipeline, expect differences during
        // a simulation replay execution path in a replay testing environment. Since the state of services like
        // the pipeline may differ depending on testing environment context, you'll want to properly decouple
        // depending on the use case. Specifically in this example, we want to keep track of pipeline state
        // while still being replay-safe.
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            switch (ev.NewState)
            {
                // Only vehicles are torn down on destruction, and only while a jump state is
                // active.
                case EntityLifetimeStage.BecomingDestroyed:
                    {
                        var jumpingEntity = ev.Entity;
                        if (jumpingEntity.Is<Vehicle>())
                        {
                            JumpComponent jumpComponent = jumpingEntity.Components.Get<JumpComponent>();
                            if (jumpComponent.CurrentState != null)
                            {
                                var jumpStatePayload = new JumpStatePayload(jumpComponent, this.Services.Require<IEventBroadcaster>(), mJumpStatePools, mGameAttributes);

                                // trigger shutdown behavior for the entity
                                ShutdownState(jumpComponent, jumpingEntity);
                                // Every active pooled state is asked to drop the entity so no
                                // state keeps a reference to a destroyed entity.
                                foreach (JumpStateBase state in mJumpStatePools.GetActiveInstancesOf<JumpStateBase>())
                                {
                                    state.RemoveEntity(jumpingEntity, jumpStatePayload);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handler for the Entity map collision event, used to toggle whether jumping entities have collided with the map at least once or not.
        /// </summary>
        /// <param name="ev">The Entity collision event.</param>
        private void EntityMapCollisionEventHandler(EntityMapCollisionEvent ev)
        {
            var jumpingEntity = ev.Entity;
            if (jumpingEntity.Components.Has<JumpComponent>())
            {
                JumpComponent jumpComponent = jumpingEntity.Components.Get<JumpComponent>();
                // The flag persists for the rest of the jump and is read by the in-flight state to
                // end the flight.
                jumpComponent.HasCollidedWithMap = true;
            }
        }

        /// <summary>
        /// Handler for the JumpRequestEvent, processing a Jump Request for valid Entities.
        /// </summary>
        /// <param name="ev">The JumpRequestEvent in an ExternalEvent timeline.</param>
        private void JumpRequestEventHandler(JumpRequestEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;

            // The request is ignored unless the entity already carries a jump component.
            if (!jumpingEntity.Components.Has<JumpComponent>()) return;

            //if a jump request can be approved
            var entityHumanoidComponent = jumpingEntity.Components.Get<HumanoidComponent>();
            var entityBuffComponent = jumpingEntity.Components.Get<BuffComponent>();
            var operators = entityBuffComponent.ModificationOperations;

            // Movement-disabling buffs block the jump only when one of the three listed operation
            // IDs is set.
            if (operators != null &&
                (operators.CasetId.IsSet() ||
                 operators.ChekovId.IsSet()||
                 operators.KrenimId.IsSet()) &&
                BuffUtility.IsMovementDisabled(operators))
            {
                return;
            }

            // Checked before the stance rule below, which dereferences the humanoid component.
            if (entityHumanoidComponent == null 
                || entityHumanoidComponent.StanceState.Has(StanceStateID.Acted3))
            {
                FixedDebug.Log<Sim>(jumpingEntity, "Skipping this because stance is Acted3");
                return;
            }

            var entityMovementComponent = jumpingEntity.Components.Get<TacticalMovementComponent>();
            if (entityMovementComponent.LockedOnTarget)
            {
                FixedDebug.Log<Sim>(jumpingEntity, "movement component is locked on target");
                // A locked-on entity does not jump; instead a combat bail is broadcast.
                jumpingEntity.Service<EventProcess<Sim>>().Broadcast(TacticalCombatBailEvent.GetEvent(jumpingEntity));
                return;
            }

            if (entityBuffComponent.IsDisabled == true || mGameAttributes.StanceRulesAsset.JumpDisabled.IsSatisfiableBy(entityHumanoidComponent.StanceState))
            {
                FixedDebug.Log<Sim>(jumpingEntity, "Trying to jump but buffs are disabling it");
                return;
            }

            if (jumpingEntity.IsTaggedBy<DodgingTag>() == true)
            {
                FixedDebug.Log<Sim>(jumpingEntity, "Trying to jump but is dodging");
                return;
            }

            if(jumpingEntity.IsTaggedBy<KnockedDownTag>() == true)
            {
                FixedDebug.Log<Sim>(jumpingEntity, "Trying to jump but player is knocked down");
                return;
            }

            // Checks run from buffs to stance, lock-on, disable rules, dodging and knockdown; the
            // jump tag is checked last.
            if (CanJump(jumpingEntity))
            {
                var jumpTarget = ev.JumpTarget;
                // Provider and target are copied so the jump owns its data separately from the
                // event, which is pooled and reused.
                ev.JumpActionProvider.CopyTo(ref jumpTarget, out var copiedProvider, out var copiedTarget);
                var jumpComponent = JumpComponent.Reserve(copiedProvider, copiedTarget);
                // A fresh component replaces any existing one before the start event is broadcast.
                jumpingEntity.Components.Set(jumpComponent);
                mEntityProcess.Broadcast(JumpStartedEvent.GetEvent(jumpingEntity));
                // CurrentState is null on a fresh component, so this only enters the idle state.
                TransitionStates(jumpingEntity, jumpComponent, jumpComponent.CurrentState,
                    IdleJumpState.Get<IdleJumpState>(), new JumpStatePayload(jumpComponent, this.Services.Require<IEventBroadcaster>(), mJumpStatePools, mGameAttributes));
            }
        }

        /// <summary>
        /// Handler for the <see cref="JumpLaunchedEvent"/>, used to capture Launch events for a Jump.
        /// </summary>
        /// <param name="ev">The JumpLaunchedEvent in an ExternalEvent timeline.</param>
        private void JumpLaunchedEventHandler(JumpLaunchedEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;
            if (jumpingEntity.Is<Vehicle>())
            {
                // Stage handlers for launch, apex and landing only act on vehicles; the completed
                // handler checks only for a component.
                var statefulEventTriggerRecords = jumpingEntity.Components.Get<JumpComponent>().ActiveStatefulEventTriggers;
                for (int i0 = 0, i1 = statefulEventTriggerRecords.Count; i0 < i1; i0++)
                {
                    // i1 is captured once, so records removed during the response must keep the
                    // count consistent.
                    var statefulTriggerRecord = statefulEventTriggerRecords.mCollection[i0];
                    if (statefulTriggerRecord.Event == JumpTriggerEventID.Launch)
                    {
                        TriggerEventResponse(statefulTriggerRecord.Event, jumpingEntity, jumpingEntity.Components.Get<JumpComponent>());
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the <see cref="JumpApexReachedEvent"/>, used to capture a JumpApexReached event for a Jump.
        /// </summary>
        /// <param name="ev">The JumpApexReachedEvent in an ExternalEvent timeline.</param>
        private void JumpApexReachedEventHandler(JumpApexReachedEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;
            if (jumpingEntity.Is<Vehicle>())
            {
                var statefulEventTriggerRecords = jumpingEntity.Components.Get<JumpComponent>().ActiveStatefulEventTriggers;
                for (int i0 = 0, i1 = statefulEventTriggerRecords.Count; i0 < i1; i0++)
                {
                    var statefulTriggerRecord = statefulEventTriggerRecords.mCollection[i0];
                    if (statefulTriggerRecord.Event == JumpTriggerEventID.ApexReached)
                    {
                        TriggerEventResponse(statefulTriggerRecord.Event, jumpingEntity, jumpingEntity.Components.Get<JumpComponent>());
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the <see cref="JumpLandedEvent"/>, used to capture Landed events for a Jump.
        /// </summary>
        /// <param name="ev">The JumpLandedEvent in an ExternalEvent timeline.</param>
        private void JumpLandedEventHandler(JumpLandedEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;
            if (jumpingEntity.Is<Vehicle>())
            {
                var statefulEventTriggerRecords = jumpingEntity.Components.Get<JumpComponent>().ActiveStatefulEventTriggers;
                for (int i0 = 0, i1 = statefulEventTriggerRecords.Count; i0 < i1; i0++)
                {
                    var statefulTriggerRecord = statefulEventTriggerRecords.mCollection[i0];
                    if (statefulTriggerRecord.Event == JumpTriggerEventID.Landed)
                    {
                        TriggerEventResponse(statefulTriggerRecord.Event, jumpingEntity, jumpingEntity.Components.Get<JumpComponent>());
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the <see cref="JumpCompletedEvent"/>, used to capture Completed events for a Jump.
        /// </summary>
        /// <param name="ev">The JumpCompletedEvent in an ExternalEvent timeline.</param>
        private void JumpCompletedEventHandler(JumpCompletedEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;
            if (jumpingEntity.Components.Has<JumpComponent>())
            {
                var jumpComponent = jumpingEntity.Components.Get<JumpComponent>();
                var statefulEventTriggerRecords = jumpComponent.ActiveStatefulEventTriggers;
                for (int i0 = 0, i1 = statefulEventTriggerRecords.Count; i0 < i1; i0++)
                {
                    var statefulTriggerRecord = statefulEventTriggerRecords.mCollection[i0];
                    if (statefulTriggerRecord.Event == JumpTriggerEventID.End)
                    {
                        TriggerEventResponse(statefulTriggerRecord.Event, jumpingEntity, jumpComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Shuts down the Jump of the specific <see cref="Entity"/> through its <see cref="JumpComponent"/>
        /// to ensure that the Jump is completely safe for the associated <see cref="Entity"/>.
        /// </summary>
        /// <param name="jumpComponent">The <see cref="JumpComponent"/> associated to the <see cref="Entity"/> who is Jumping.</param>
        /// <param name="jumpingEntity">The jumping <see cref="Entity"/>.</param>
        private void ShutdownState(JumpComponent jumpComponent, Entity<Sim> jumpingEntity)
        {
            // Trigger records are released only while the jumping tag is present, so a second
            // shutdown does not release them twice.
            if (jumpingEntity.IsTaggedBy<JumpingTag>() == true)
            {
                jumpingEntity.ClearTag<JumpingTag>();
                var statefulEventTriggerRecords = jumpComponent.ActiveStatefulEventTriggers;
                while (statefulEventTriggerRecords.Count > 0)
                {
                    var record = statefulEventTriggerRecords.DequeueHead();
                    record.Release();
                }
            }
            var jumpStatePayload = new JumpStatePayload(jumpComponent, this.Services.Require<IEventBroadcaster>(), mJumpStatePools, mGameAttributes);
            // CurrentState must be non-null here; every caller checks it or has just exited a
            // state.
            jumpComponent.CurrentState.OnStateExit(jumpingEntity, jumpStatePayload);
            foreach (JumpStateBase state in mJumpStatePools.GetActiveInstancesOf<JumpStateBase>())
            {
                state.RemoveEntity(jumpingEntity, jumpStatePayload);
            }
            jumpingEntity.RemoveState(mGameAttributes.AffectorsAsset.StanceState);
            // Removing the component comes last because the steps above still read it.
            jumpingEntity.Components.Remove<JumpComponent>();
        }

        private void TriggerEventResponse(JumpTriggerEventID triggerEventID, Entity<Sim> jumpingEntity, JumpComponent jumpComponent)
        {
            // One-shot triggers run before stateful ones for the same event.
            TriggerOneShotEventResponse(triggerEventID, jumpingEntity, jumpComponent);
            TriggerStatefulEventResponse(triggerEventID, jumpingEntity, jumpComponent);
        }

        /// <summary>
        /// Triggers one-shot event response behaviors.
        /// </summary>
        private void TriggerOneShotEventResponse(JumpTriggerEventID triggerEventID, Entity<Sim> jumpingEntity, JumpComponent jumpComponent)
        {
            var sharedTriggers = jumpComponent.JumpActionProvider.SharedJumpData.Triggers;
            for (var i0 = 0; i0 < sharedTriggers.Length; ++i0)
            {
                var trigger = sharedTriggers[i0];
                if (trigger.Event != triggerEventID) continue;
                // Apply runs before remove, so a state in both lists ends removed.
                jumpingEntity.Components.Exec<StateComponent>(tstate => tstate.ActiveStates.ForEachCategoryState(trigger.ApplyCategoryStateIDs, jumpingEntity.SetState));
                jumpingEntity.Components.Exec<StateComponent>(tstate => tstate.ActiveStates.ForEachCategoryState(trigger.RemoveCategoryStateIDs, jumpingEntity.RemoveState));
            }
        }

        /// <summary>
        /// Triggers stateful event response behaviors.
        /// </summary>
        private void TriggerStatefulEventResponse(JumpTriggerEventID triggerEventID, Entity<Sim> jumpingEntity, JumpComponent jumpComponent)
        {
            var statefulTriggerRecords = jumpComponent.ActiveStatefulEventTriggers;
            // The index advances manually because Deactivate removes the record in place and
            // updates i0 and i1.
            for (int i0 = 0, i1 = statefulTriggerRecords.Count; i0 < i1;)
            {
                var statefulTriggerRecord = statefulTriggerRecords.mCollection[i0];
                if (statefulTriggerRecord.Event != triggerEventID)
                {
                    ++i0;
                    continue;
                }
                switch (statefulTriggerRecord.StagesToTrigger)
                {
                    case TriggerActionStageFlags.Activate:
                        var sharedTrigger = statefulTriggerRecord.Trigger.SharedTrigger;
                        jumpingEntity.Components.Exec<StateComponent>(tstate => tstate.ActiveStates.ForEachCategoryState(sharedTrigger.ApplyCategoryStateIDs, jumpingEntity.SetState));
                        jumpingEntity.Components.Exec<StateComponent>(tstate => tstate.ActiveStates.ForEachCategoryState(sharedTrigger.RemoveCategoryStateIDs, jumpingEntity.RemoveState));
                        // After its first activation a record moves to Update, so the next
                        // matching event processes it rather than re-applying.
                        statefulTriggerRecord.StagesToTrigger = TriggerActionStageFlags.Update;
                        break;
                    case TriggerActionStageFlags.Update:
                        statefulTriggerRecord.Trigger.ProcessTriggerEventOperation(jumpingEntity);
                        break;
                    case TriggerActionStageFlags.Deactivate:
                        statefulTriggerRecord.Trigger.SharedTrigger.CleanupTriggerEvent(jumpingEntity);
                        statefulTriggerRecords.Remove(ref i0, ref i1);
                        // continue skips the increment because removal has already adjusted the
                        // index.
                        continue;
                }
                ++i0;
            }
        }

        /// <summary>
        /// Receiving a Jump Request from other systems, this function is used to determine whether the specific <see cref="Entity"/> can Jump
        /// depending on whether it carries the jump tag.
        /// </summary>
        /// <param name="jumpingEntity">The <see cref="Entity"/> in question.</param>
        /// <returns>True or false depending on the resulting behavior.</returns>
        private bool CanJump(Entity<Sim> jumpingEntity)
        {
            // Only entities carrying the configured jump tag may jump.
            var isAbleToJump = jumpingEntity.IsTaggedBy(mGameAttributes.TagsAsset.JumpTag);
            return isAbleToJump;
        }

        /// <summary>
        /// Applies movement to jumping entities using the collected movement velocity from the collection in the Entity's TacticalMovementComponent.
        /// After applying all necessary movement, ensures that all velocity assigned within the Entity is cleared and prepared
        /// for the next tick.
        /// </summary>
        /// <param name="jumpingEntity">The <see cref="Entity"/> who is jumping.</param>
        /// <param name="jumpComponent">The <see cref="JumpComponent"/> containing all state and data for a Jump.</param>
        private void ApplyMovement(Entity<Sim> jumpingEntity, JumpComponent jumpComponent)
        {
            var velocityIntegratorData = jumpComponent.JumpActionProvider.VelocityIntegratorData;
            var movementComponent = jumpingEntity.Components.Get<TacticalMovementComponent>();
            var mapLocationComponent = jumpingEntity.Components.Get<MapLocationComponent>();

            using (var velocityDurationCache = FixedPoint3.Borrow())
            {
                using (var velocityMapLocationCache = FixedPoint3.Borrow())
                {
                    // Velocity is gathered and converted into map-location space in borrowed
                    // points, which are returned at the end of the using blocks.
                    movementComponent.GatherMovementVelocity(velocityDurationCache.Value, mGameAttributes);
                    movementComponent.ConvertMovementVelocityInto(velocityDurationCache.Value,
                                                velocityMapLocationCache.Value,
                                                mapLocationComponent.Value);

                    JumpingMovementHelper.CalculateVelocity(movementComponent, jumpComponent);

                    SourceMovementHelper.CalculatePositionalDestination(movementComponent, FixedDefinitions.JumpSourceMovePrecision);
                    // The position is projected over one delta of time before the height is
                    // adjusted against it.
                    var adjustedFuturePosition = mapLocationComponent.Translate(movementComponent.FuturePositionDestination, mDeltaTime);

                    SourceMovementHelper.CalculateHeightAdjustment(mapLocationComponent,
                                                                movementComponent,
                                                                velocityIntegratorData,
                                                                adjustedFuturePosition,
                                                                mDeltaTime);


                    movementComponent.Velocity += movementComponent.VelocityAdjustment;
                    mapLocationComponent.Value = adjustedFuturePosition;
                    // The future destination is reset so the next tick starts from zero.
                    movementComponent.FuturePositionDestination = default(FixedPoint3);
                }
            }
        }
    }
}
