using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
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
        private Real mDeltaTime;
        // Ths pools reserving all jumping states
        private PoolManager mJumpStatePools;
        // Queues up Entities for processing
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessJumpingEntitiesDelegate;
        // The jumping entities of the current processing pass
        private readonly Collection<Entity<Sim>> mJumpingEntities = new Collection<Entity<Sim>>();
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
            mEntityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEntityProcess.AddHandler<EntityMapCollisionEvent>(EntityMapCollisionEventHandler);
            mEntityProcess.AddHandler<JumpRequestEvent>(JumpRequestEventHandler);
            mEntityProcess.AddHandler<JumpLaunchedEvent>(JumpLaunchedEventHandler);
            mEntityProcess.AddHandler<JumpApexReachedEvent>(JumpApexReachedEventHandler);
            mEntityProcess.AddHandler<JumpLandedEvent>(JumpLandedEventHandler);
            mEntityProcess.AddHandler<JumpCompletedEvent>(JumpCompletedEventHandler);

            // The pool provider must be bound before initialisation, as its pools are read here.
            mJumpStatePools = mPoolConfigProvider.JumpStatePools;
            JumpComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            // A jump's states run on each tick for one tick's duration.
            mDeltaTime = Real.One / ((Sim.Simulation)entityProcess).TicksPerSecond;
        }

        /// <see cref="IProcessor.OnShutdown"/>
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEntityProcess.RemoveHandler<EntityMapCollisionEvent>(EntityMapCollisionEventHandler);
            mEntityProcess.RemoveHandler<JumpRequestEvent>(JumpRequestEventHandler);
            mEntityProcess.RemoveHandler<JumpLaunchedEvent>(JumpLaunchedEventHandler);
            mEntityProcess.RemoveHandler<JumpApexReachedEvent>(JumpApexReachedEventHandler);
            mEntityProcess.RemoveHandler<JumpLandedEvent>(JumpLandedEventHandler);
            mEntityProcess.RemoveHandler<JumpCompletedEvent>(JumpCompletedEventHandler);

            // Dropped on shutdown so no state pool is touched after the processor stops.
            mJumpStatePools = null;
        }

        /// <see cref="SimProcessorBase.DoProcess(EntityProcess{Sim, SimCreationPayload}, IConsistencyRecord)"/>
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Only entities with both a jump and a buff component are stepped.
            // They are gathered first, since a jump that ends removes its component.
            mJumpingEntities.Clear();
            foreach (var jumpingEntity in entityProcess.EntitySystem.Query().HasAll<JumpComponent>().HasAll<BuffableComponent<Sim>>())
            {
                mJumpingEntities.Add(jumpingEntity);
            }

            for (int i = 0; i < mJumpingEntities.Count; ++i)
            {
                mProcessJumpingEntitiesDelegate(mJumpingEntities[i], consistencyRecord);
            }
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

            // Each tick starts with a full delta of time and a cleared break flag; states end
            // the loop by setting BreakProcessingForTick.
            jumpComponent.ProcessorTimeRemainingForTick = this.mDeltaTime;
            jumpComponent.BreakProcessingForTick = false;

            // Several states may run in one tick: the loop keeps transitioning until a state
            // sets the break flag or returns null.
            while (!jumpComponent.BreakProcessingForTick)
            {
                var jumpStatePayload = new JumpStatePayload(jumpComponent, mEntityProcess, mJumpStatePools, mGameAttributes);
                // currentState is read from the component once before the loop, so a null
                // CurrentState here would throw.
                JumpStateBase nextState = currentState.TickState(jumpingEntity, jumpStatePayload, jumpComponent.ProcessorTimeRemainingForTick);

                // A timed state whose phase ran out hands over to the phase after it.
                if (nextState == currentState && !jumpComponent.BreakProcessingForTick)
                {
                    nextState = GetStateAfterPhase(jumpingEntity, jumpComponent, currentState, jumpStatePayload);
                }

                //NOTE: Potentially restructure, but this code is used to prevent the object from transitioning when the state is null.
                if (nextState == null)
                {
                    // A null next state leaves the entity in its current state with no exit or
                    // enter calls (after a completed jump, which has shut down already).
                    return;
                }

                TransitionStates(jumpingEntity, jumpComponent, currentState, nextState, jumpStatePayload);

                // update for next loop
                currentState = nextState;
            }

            // In flight, the jumper moves for the tick.
            if (jumpComponent.CurrentState is InflightJumpState)
            {
                ApplyMovement(jumpingEntity, jumpComponent);
            }

            consistencyRecord.AddElement(sCurrentStateLabel, jumpComponent.CurrentState.GetChecksum());
            consistencyRecord.AddElement(sTargetLabel, jumpComponent.Target.GetChecksum());
        }

        /// <summary>
        /// The state after a timed phase that ran out: the wind-up launches the jump into its
        /// flight, and the recovery completes the jump, which then shuts down (null is returned).
        /// </summary>
        private JumpStateBase GetStateAfterPhase(Entity<Sim> jumpingEntity, JumpComponent jumpComponent, JumpStateBase finishedState, JumpStatePayload payload)
        {
            if (finishedState is WindupJumpState)
            {
                JumpingMovementHelper.Launch(jumpingEntity.Components.Get<MovementStateComponent>(), jumpComponent, PositionComponent.GetPosition3(jumpingEntity));
                mEntityProcess.Post(JumpLaunchedEvent.GetEvent(jumpingEntity));
                return InflightJumpState.Instance;
            }

            if (finishedState is RecoveryJumpState)
            {
                mEntityProcess.Post(JumpCompletedEvent.GetEvent(jumpingEntity));
                TransitionStates(jumpingEntity, jumpComponent, finishedState, null, payload);
                return null;
            }

            return finishedState;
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
                    // fromState is exited first.
                    fromState.Exit(jumpingEntity, payload);

                    // Leaving to a null state ends the jump and removes its component.
                    if (toState == null)
                    {
                        ShutdownState(jumpComponent, jumpingEntity);
                    }
                }

                if (toState != null)
                {
                    toState.Enter(jumpingEntity, payload);
                    jumpComponent.CurrentState = toState;

                    if (fromState == null)
                    {
                        // The unit's own movement gives way to the jump: its movement state
                        // machine goes idle as the jump's first state is entered.
                        var movementStateComponent = jumpingEntity.Components.Get<MovementStateComponent>();
                        if (!(movementStateComponent.CurrentState is IdleMovementState))
                        {
                            MovementStateComponent.SetToIdle(jumpingEntity, mEntityProcess);
                        }
                    }

                    // The jump's stateful triggers register a record as its first state is
                    // entered, their actions run, and ShutdownState later releases the records.
                    if (fromState == null && jumpComponent.JumpActionProvider.StatefulEventTriggers != null)
                    {
                        var statefulEventTriggers = jumpComponent.JumpActionProvider.StatefulEventTriggers;
                        for (var i = 0; i < statefulEventTriggers.Count; i++)
                        {
                            ActionProviderBase actionProvider = statefulEventTriggers[i].ActionProvider;
                            if (actionProvider == null) continue;

                            ActionBase action = actionProvider.Action;
                            var record = new StatefulEventTriggerActionRecord<JumpStatefulEventTrigger, JumpTriggerEventID>(action, action.GetStateContainer(), statefulEventTriggers[i]);
                            jumpComponent.ActiveStatefulEventTriggers.Add(record);
                            mEntityProcess.Post(EnqueueActionEvent.GetEvent(action, jumpingEntity, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(jumpingEntity), jumpingEntity,
                                ActionCollectionCompletionEventType.None, jumpComponent.Target, false, record.ActionStateContainer));
                        }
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
            switch (ev.NewStage)
            {
                // Only jumping entities are torn down on shutdown, and only while a jump state is
                // active.
                case EntityLifetimeStage.Shutdown:
                    {
                        var jumpingEntity = ev.UpdatedEntity;
                        if (jumpingEntity.Components.Has<JumpComponent>())
                        {
                            JumpComponent jumpComponent = jumpingEntity.Components.Get<JumpComponent>();
                            if (jumpComponent.CurrentState != null)
                            {
                                var jumpStatePayload = new JumpStatePayload(jumpComponent, mEntityProcess, mJumpStatePools, mGameAttributes);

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
            var jumpingEntity = ev.CollidingEntity;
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

            // The request is ignored unless the entity has the place and the movement state
            // component that a jump moves.
            if (!jumpingEntity.Components.Has<PositionComponent>() || !jumpingEntity.Components.Has<MovementStateComponent>()) return;

            //if a jump request can be approved
            // An immobilized entity (one whose movement is disabled) does not jump.
            if (EntityStateHelper.IsImmobile(jumpingEntity))
            {
                FixedDebug.Log<Sim>(jumpingEntity, "Trying to jump but buffs are disabling it");
                return;
            }

            // The movement check runs first; the jump tag is checked last.
            if (CanJump(jumpingEntity))
            {
                var jumpTarget = ev.JumpTarget;
                // Provider and target are copied so the jump owns its data separately from the
                // event, which is pooled and reused.
                ev.JumpActionProvider.CopyTo(ref jumpTarget, out var copiedProvider, out var copiedTarget);
                var jumpComponent = JumpComponent.Reserve(copiedProvider, copiedTarget);
                // A fresh component replaces any existing one before the start event is broadcast.
                jumpingEntity.Components.Set(jumpComponent);
                mEntityProcess.Post(JumpStartedEvent.GetEvent(jumpingEntity));
                // CurrentState is null on a fresh component, so this only enters the wind-up state.
                var jumpStatePayload = new JumpStatePayload(jumpComponent, mEntityProcess, mJumpStatePools, mGameAttributes);
                var windupState = PooledJumpStateBase.Get<WindupJumpState>(jumpingEntity, jumpStatePayload);
                windupState.Setup(copiedProvider.WindupTime);
                TransitionStates(jumpingEntity, jumpComponent, jumpComponent.CurrentState,
                    windupState, jumpStatePayload);
            }
        }

        /// <summary>
        /// Handler for the <see cref="JumpLaunchedEvent"/>, used to capture Launch events for a Jump.
        /// </summary>
        /// <param name="ev">The JumpLaunchedEvent in an ExternalEvent timeline.</param>
        private void JumpLaunchedEventHandler(JumpLaunchedEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;
            if (jumpingEntity.Components.Has<JumpComponent>())
            {
                // The launch begins the flight.
                TriggerEventResponse(JumpTriggerEventID.OnInflightBegin, jumpingEntity, jumpingEntity.Components.Get<JumpComponent>());
            }
        }

        /// <summary>
        /// Handler for the <see cref="JumpApexReachedEvent"/>, used to capture a JumpApexReached event for a Jump.
        /// </summary>
        /// <param name="ev">The JumpApexReachedEvent in an ExternalEvent timeline.</param>
        private void JumpApexReachedEventHandler(JumpApexReachedEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;
            if (jumpingEntity.Components.Has<JumpComponent>())
            {
                TriggerEventResponse(JumpTriggerEventID.OnApexReached, jumpingEntity, jumpingEntity.Components.Get<JumpComponent>());
            }
        }

        /// <summary>
        /// Handler for the <see cref="JumpLandedEvent"/>, used to capture Landed events for a Jump.
        /// </summary>
        /// <param name="ev">The JumpLandedEvent in an ExternalEvent timeline.</param>
        private void JumpLandedEventHandler(JumpLandedEvent ev)
        {
            var jumpingEntity = ev.JumpingEntity;
            if (jumpingEntity.Components.Has<JumpComponent>())
            {
                // Down from its flight, the jumper stands at its height over the terrain, and the
                // flight's velocity is spent.
                jumpingEntity.Components.Get<MovementStateComponent>().Velocity = Vector3.Zero;
                mEntityProcess.Post(SetHeightRequestEvent.GetEvent(jumpingEntity));
                // The landing ends the flight.
                TriggerEventResponse(JumpTriggerEventID.OnInflightEnd, jumpingEntity, jumpingEntity.Components.Get<JumpComponent>());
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
                // The completion ends the recovery, and the jump.
                TriggerEventResponse(JumpTriggerEventID.OnRecoveryEnd, jumpingEntity, jumpComponent);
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
            // Trigger records are released only while the jump is not yet completed, so a second
            // shutdown does not release them twice.
            if (jumpComponent.JumpCompleted == false)
            {
                jumpComponent.JumpCompleted = true;
                var statefulEventTriggerRecords = jumpComponent.ActiveStatefulEventTriggers;
                while (statefulEventTriggerRecords.Count > 0)
                {
                    var record = statefulEventTriggerRecords.DequeueHead();
                    record.Action.ReleaseStateContainer(record.ActionStateContainer);
                }
            }
            var jumpStatePayload = new JumpStatePayload(jumpComponent, mEntityProcess, mJumpStatePools, mGameAttributes);
            // CurrentState must be non-null here; every caller checks it or has just exited a
            // state.
            jumpComponent.CurrentState.Exit(jumpingEntity, jumpStatePayload);
            foreach (JumpStateBase state in mJumpStatePools.GetActiveInstancesOf<JumpStateBase>())
            {
                state.RemoveEntity(jumpingEntity, jumpStatePayload);
            }
            // Removing the component comes last because the steps above still read it.
            jumpingEntity.Components.Remove<JumpComponent>();
            jumpComponent.Release();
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
            var sharedTriggers = jumpComponent.JumpActionProvider.EventTriggers?.Items;
            if (sharedTriggers == null) return;
            for (var i0 = 0; i0 < sharedTriggers.Count; ++i0)
            {
                var trigger = sharedTriggers[i0];
                if (trigger == null || trigger.EventID != triggerEventID) continue;
                // The trigger's action runs on the jumping entity, towards the jump's target.
                ActionProviderBase actionProvider = trigger.TriggeredAction?.Resolved;
                if (actionProvider == null || actionProvider.Action == null) continue;
                mEntityProcess.Post(EnqueueActionEvent.GetEvent(actionProvider.Action, jumpingEntity, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(jumpingEntity), jumpingEntity,
                    ActionCollectionCompletionEventType.None, jumpComponent.Target));
            }
        }

        /// <summary>
        /// Triggers stateful event response behaviors.
        /// </summary>
        private void TriggerStatefulEventResponse(JumpTriggerEventID triggerEventID, Entity<Sim> jumpingEntity, JumpComponent jumpComponent)
        {
            var statefulTriggerRecords = jumpComponent.ActiveStatefulEventTriggers;
            // The records' actions run from the jump's start (TransitionStates) and are switched
            // off at its end: an action that can be undone is undone, and ShutdownState then
            // releases the records.
            if (triggerEventID != JumpTriggerEventID.OnRecoveryEnd) return;
            for (int i0 = 0, i1 = statefulTriggerRecords.Count; i0 < i1; ++i0)
            {
                var statefulTriggerRecord = statefulTriggerRecords[i0];
                ActionHelper.TryUndo(statefulTriggerRecord.Action, statefulTriggerRecord.ActionStateContainer);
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
            var jumpTag = mGameAttributes.JumpTag?.Resolved;
            var isAbleToJump = jumpTag != null && TagsHelper.HasTag(jumpingEntity, jumpTag);
            return isAbleToJump;
        }

        /// <summary>
        /// Applies movement to jumping entities using the flight's velocity in the Entity's MovementStateComponent.
        /// The velocity is bent for the tick and the position moves by it; a flight that gets to its target
        /// comes down there, which touches the map and so ends the flight.
        /// </summary>
        /// <param name="jumpingEntity">The <see cref="Entity"/> who is jumping.</param>
        /// <param name="jumpComponent">The <see cref="JumpComponent"/> containing all state and data for a Jump.</param>
        private void ApplyMovement(Entity<Sim> jumpingEntity, JumpComponent jumpComponent)
        {
            var movementComponent = jumpingEntity.Components.Get<MovementStateComponent>();
            var mapLocationComponent = jumpingEntity.Components.Get<PositionComponent>();

            var velocity = movementComponent.Velocity;
            var hasArrived = JumpingMovementHelper.CalculateVelocity(movementComponent, jumpComponent, mapLocationComponent.Position3, mDeltaTime, out var landingPosition);
            // The position is projected over one delta of time before the height is
            // adjusted against it.
            var adjustedFuturePosition = mapLocationComponent.Position3 + (velocity + movementComponent.Velocity) * (mDeltaTime / 2);
            // A flight that gets to its target this tick is put down there.
            if (hasArrived)
            {
                adjustedFuturePosition = landingPosition;
            }

            mapLocationComponent.PreviousPosition3 = mapLocationComponent.Position3;
            mapLocationComponent.Position3 = adjustedFuturePosition;
            mEntityProcess.Post(PositionChangedEvent.GetEvent(jumpingEntity, adjustedFuturePosition));

            if (hasArrived)
            {
                mEntityProcess.Post(EntityMapCollisionEvent.GetEvent(jumpingEntity));
            }
        }
    }
}
