using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics;
using Carbon.Core.Pipeline;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Drives construction for every entity with an UnderConstructionComponent: start and cancel
    /// requests arrive as events, are queued, and are drained once per logic frame in DoProcess
    /// before the per-entity pass runs.
    /// </summary>
    public class UnderConstructionProcessor : SimProcessorBase, IUse<GameAttributes>, IUse<RTSGameMap>
    {
        private static readonly Name sBuiltPercentageLabel = "builtPercentage";

        private Real mDeltaTime;

        private GameAttributes mGameAttributes;
        private RTSGameMap mRTSGameMap;
        /// <summary>
        /// Filled by the event handler between frames and cleared after each drain, so a request is
        /// acted on at most once.
        /// </summary>
        private readonly Collection<Entity<Sim>> mStartConstructionRequests = new();
        private readonly Collection<CancelConstructionRequest> mCancelConstructionRequests = new();

        #region DelegateActions
        /// <summary>
        /// Cached delegate for the per-entity pass. Find needs it assigned, because an unassigned
        /// field would reach Find as null.
        /// </summary>
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessUnderConstructionDelegate;
        #endregion // DelegateActions

        /// Initializes the EntityProcess by recording the component type requirements for subsequent
        /// invocations of <see cref="DoProcess"/>.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            entityProcess.RequireComponent<UnderConstructionComponent>();

            // Handlers are removed again in OnShutdown. Adding them twice would queue every
            // request twice.
            this.EventManager.AddHandler<StartConstructionRequestEvent>(this.StartConstructionRequestEventHandler);
            this.EventManager.AddHandler<CancelConstructionRequestEvent>(this.CancelConstructionRequestEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnShutdown(entityProcess);

            this.EventManager.RemoveHandler<StartConstructionRequestEvent>(this.StartConstructionRequestEventHandler);
            this.EventManager.RemoveHandler<CancelConstructionRequestEvent>(this.CancelConstructionRequestEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The fixed logic frame delta is used as the progress step, so one frame adds the same
            // fraction however long it actually took. With a delta of 0.05 a build needs 20 frames
            // to go from 0 to 1.
            Real gameDelta = this.mGameAttributes.GameLogicFrameDelta;
            // We use fixed delta time here, because we don't want to adjust the construction percent every delay.
            this.mDeltaTime = gameDelta;

            // Starts are handled before cancels. A start and a cancel for the same constructor in
            // one frame therefore end with the cancel winning.
            this.ProcessStartConstructionRequests(entityProcess);

            this.ProcessCancelConstruction(entityProcess);

            // The per-entity pass runs last so it sees the states set by the start and cancel
            // steps in this same frame.
            entityProcess.EntityCollection.Find(this.mProcessUnderConstructionDelegate, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessStartConstructionRequests(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            foreach (Entity<Sim> constructor in this.mStartConstructionRequests)
            {
                // A constructor with no ConstructorComponent in its blueprint cannot pick a
                // target, so its request is dropped.
                if (!constructor.Blueprint.TryGetElement(out ConstructorComponent constructorComponent))
                {
                    Debugger.Break();
                    continue;
                }

                CaptureIDSet constructorIDRecord = constructor.IDs;

                if (constructorComponent.StartConstructionIDTracker.TryGetSelectedEntity(out Entity<Sim> entityToConstruct, constructorIDRecord.CollectionID))
                {
                    this.TryStartConstruction(constructor, constructorComponent, entityToConstruct, entityProcess);
                }
            }

            // Cleared only after the loop, because clearing inside the foreach would change the
            // collection while it is being enumerated.
            this.mStartConstructionRequests.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TryStartConstruction(Entity<Sim> constructor, ConstructorComponent constructorComponent, Entity<Sim> entityToConstruct, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // An entity without an UnderConstructionComponent cannot take progress, so the request
            // is turned into a cancel instead.
            if (!entityToConstruct.TryGetComponent(out UnderConstructionComponent underConstructionComponent))
            {
                Debugger.Break();
                EventPool.ReturnEvent(entityToConstruct.RefEntityIDs(), null, CancelConstructionRequestEvent.Instance);
                return;
            }

            CaptureIDSet entityToConstructIDs = entityToConstruct.IDs;
            // A valid parent pool means construction has already started under some anchor, and
            // starting again would re-parent it.
            if (entityToConstructIDs.ParentIDPool != IDPoolRegistry.Instance.INVALID)
            {
                Debugger.Break();
                EventPool.ReturnEvent(entityToConstruct.RefEntityIDs(), null, CancelConstructionRequestEvent.Instance);
                return;
            }

            #region CommanderCheck
            // With no commander to replace, the selection is dropped from the tracker so later
            // frames do not retry it.
            if (!this.mRTSGameMap.TryGetCommanderToBeReplaced(constructor, out Entity<Sim> commanderToBeReplaced))
            {
                // The constructor doesn't have a commander.
                // The constructor is probably already been destroyed for other reasons. 
                // Since it doesn't have a commander, its constructor components won't exist, and its ConstructorComponent reference is be null.
                this.RemoveEntityFromConstructionIDTracker(constructorComponent, entityToConstruct);
                return;
            }

            // If the commander's occupying ID is zero, it means it isn't built on a map yet.
            if (underConstructionComponent.OccupyingID == 0)
            {
                // The selection stays in the tracker, so the start is tried again on a later
                // request.
                return;
            }

            if (entityToConstruct.TryGetComponent(out DeployableComponent deployableComponent))
            {
                if (!this.mRTSGameMap.TryGetOccupyingEntity(underConstructionComponent.OccupyingID, out Entity<Sim> anchor))
                {
                    return;
                }

                #region Anchor
                // Debug-only check that the anchor fits the deployable's construction attributes
                // and owns the occupying ID.
                this.AssertAnchorIsCorrect(entityToConstruct, anchor, deployableComponent.Parent.Attributes);

                // We have an anchor, now perform cleanup so that the placement system can reuse its data to check placement.
                constructorComponent.CachedOccupyingIDNotEmpty = false;
                #endregion Anchor

                // Deployables build at the anchor's rate. Anything else builds at the
                // constructor's own rate.
                Real constructionRate = anchor.GetSafeElementFromBlueprint<AnchorAttributes, Sim>().ConstructionRate;
                this.StartConstruction(entityToConstruct, anchor, constructionRate, entityProcess);
            }
            else
            {
                Real constructionRate = constructorComponent.Attributes.ConstructionRate;
                this.StartConstruction(entityToConstruct, constructor, constructionRate, entityProcess);
            }
            #endregion CommanderCheck
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RemoveEntityFromConstructionIDTracker(ConstructorComponent constructorComponent, Entity<Sim> entityToRemove)
        {
            bool canRemove = constructorComponent.StartConstructionIDTracker.RemoveSelectedUUID(entityToRemove, out _);
            #region Assertion
            if (!canRemove)
            {
                Debugger.Break();
            }
            #endregion Assertion

            return canRemove;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessCancelConstruction(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            foreach (CancelConstructionRequest request in this.mCancelConstructionRequests)
            {
                Entity<Sim> constructor = request.Constructor;
                if (!constructor.Blueprint.TryGetElement(out ConstructorComponent constructorComponent))
                {
                    continue;
                }

                CaptureIDSet constructorIDRecord = constructor.IDs;
                if (constructorComponent.StartConstructionIDTracker.TryGetSelectedEntity(out Entity<Sim> entityInConstruction, constructorIDRecord.CollectionID))
                {
                    this.CancelConstruction(constructor, entityInConstruction, entityProcess);
                }
            }

            this.mCancelConstructionRequests.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelConstruction(Entity<Sim> constructor, Entity<Sim> entityInConstruction, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // GetElement is used without a check here, because ProcessCancelConstruction has
            // already confirmed that this element exists.
            ConstructorComponent constructorComponent = constructor.Blueprint.GetElement<ConstructorComponent>();
            this.RemoveEntityFromConstructionIDTracker(constructorComponent, entityInConstruction);

            this.AssertUnderConstructionComponent(entityInConstruction, out UnderConstructionComponent underConstructionComponent);

            /* Since the onConstruction state for both buildings on map or deployer,
             * so that the deployable asset can't be changed back to the state before construction started. */
            bool deployableAssetStateCanRevert = !(entityInConstruction.TryGetComponent(out DeployableComponent _));
            if (deployableAssetStateCanRevert)
            {
                Inventory buildVital;
                bool hasBuildVital;
                // The refund goes to the commander's inventory first and falls back to the
                // entity's own inventory. If neither exists, nothing is refunded and the
                // constructor list is left untouched.
                if (!this.TryGetInventory(underConstructionComponent.Commander, out Inventory commanderInventory, out _))
                {
                    if (!this.TryGetInventory(entityInConstruction, out Inventory investmentInventory, out _))
                    {
                        Debugger.Break();
                        return;
                    }

                    buildVital = investmentInventory;
                    hasBuildVital = true;
                }
                else
                {
                    buildVital = commanderInventory;
                    hasBuildVital = true;
                }

                if (hasBuildVital)
                {
                    // Passing the negative of the current percentage reverses everything built so
                    // far. At 0.4 built the call receives -0.4.
                    this.UpdateBuildVital(entityInConstruction, buildVital, underConstructionComponent, -underConstructionComponent.CurrentPercentage, this.EventManager);
                }
            }

            // Remove any occurrence from the destination stage from the list.
            underConstructionComponent.BeingConstructedBy.Remove(constructor);
            // If the list is empty which means no one else is constructing this building, trigger entity immediately deletion.
            if (underConstructionComponent.BeingConstructedBy.Count == 0)
            {
                // If the entity in construction is their own commander, make its commander to zero, to avoid be returned to commander it is constructed by.
                if (underConstructionComponent.Commander == constructor.EntityID)
                {
                    // Clearing the commander stops the deleted entity from being handed back to
                    // the constructor that is cancelling.
                    underConstructionComponent.Commander = 0;
                }
                this.DeleteEntity(entityInConstruction, entityProcess);
            }
            else if (underConstructionComponent.Commander == constructor.EntityID)
            {
                // If commander is set to be the constructor, we switch it to be someone else in the BeingConstructedBy list, for control, will use first item in this list.
                EntityID anotherConstructor = underConstructionComponent.BeingConstructedBy[0];
                underConstructionComponent.Commander = anotherConstructor;
            }

            // The stop event is sent to the constructor itself in both branches, whether or not
            // the building survives.
            this.EventManager.QueueEvent(constructor.RefEntityIDs(), StopEngineeringEvent.Instance, EventBroadcastScope.SelfOnly);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessUnderConstruction(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            this.AssertUnderConstructionComponent(entity, out UnderConstructionComponent underConstructionComponent);

            UnderConstructionState constructionState = underConstructionComponent.EntityConstructionState;
            switch (constructionState)
            {
                case UnderConstructionState.Destroying:
                    // Only buildings leave a DestroyedBuilding behind, and it inherits the sight
                    // rect so the area stays visible. Other entities are just deleted.
                    if (entity.Attributes is BuildingAttributes buildingAttributes)
                    {
                        ObjectPoolRegistry.Singleton.InvokeCreateObject(entity.GetEntityBlueprintDebugName(), EntityBlueprint.Create<NoneEntity>(nameof(DestroyedBuilding)), out var entityStages);
                        Entity<Sim> destroyedBuilding = ((EntityLifetimeStagesTuple<Sim, SimCreationPayload>)entityStages).EntityStages.Final;
                        destroyedBuilding.ChangeAttributes<DestructibleAttributes>(buildingAttributes);

                        if (entity.Blueprint.TryGetElement(out SightComponent sightComponent)
                            && destroyedBuilding.Blueprint.TryGetElement(out SightComponent newSightComponent))
                        {
                            newSightComponent.SightRect = sightComponent.SightRect;
                        }

                        this.CompleteBuilding(destroyedBuilding, entityProcess);
                        if (underConstructionComponent.Commander != 0)
                        {
                            Debugger.Break();
                        }
                    }
                    this.DeleteEntity(entity, entityProcess);
                    break;

                case UnderConstructionState.OnMap:
                    if (entity.TryGetComponent(out ConstructBuildingOrderComponent constructBuildingOrderComponent))
                    {
                        CommanderInBuildQueue commanderInQueue = constructBuildingOrderComponent.Commander;
                        CaptureIDSet commanderInQueueIDSet = commanderInQueue.CaptureIDSet;

                        // The return value is ignored, so if no commander is found, initiator is
                        // used as it comes back from the call.
                        this.mRTSGameMap.TryGetCommanderToBeReplaced(entity, out Entity<Sim> initiator);
                        CaptureIDSet initiatorIDSet = initiator.IDs;

                        /* This event on the constructor to request the constructed building to start construction. */
                        this.EventManager.QueueEvent(commanderInQueueIDSet, this.EventManager.GetEvent<StartConstructionRequestEvent>(initiatorIDSet), commanderInQueueIDSet.EventBroadcastScope);
                    }
                    // The OnMap flag gates the PreConstructionOnMapEvent, so the event is sent
                    // once per entity however many times the OnMap state is re-entered.
                    if (!underConstructionComponent.MutuallyExclusiveBuildStatesStatus.StateIsActive(MutuallyExclusiveBuildStates.OnMap))
                    {
                        /* Emit this event for game code to create the construct building. */
                        this.EventManager.QueueEvent(entity.RefEntityIDs(), this.EventManager.GetEvent<PreConstructionOnMapEvent>(underConstructionComponent.Commander));

                        /* Update the construct building state.*/
                        underConstructionComponent.MutuallyExclusiveBuildStatesStatus.ChangeStateActivationStatus(MutuallyExclusiveBuildStates.OnMap, true);
                    }
                    // Leaving OnMap right away means this branch runs for a single frame only.
                    this.SetConstructionProcessState(entity, UnderConstructionState.Upgrading);
                    break;

                case UnderConstructionState.Created:
                case UnderConstructionState.Upgrading:
                    // Don't process in these two states
                    break;
                // Any state not listed above is reset to Created.
                default:
                    this.SetConstructionProcessState(entity, UnderConstructionState.Created);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartConstruction(Entity<Sim> entityInConstruction, Entity<Sim> anchor, Real constructionRate, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.AssertUnderConstructionComponent(entityInConstruction, out UnderConstructionComponent underConstructionComponent);

            // The underConstruction look at the commander that need to be replaced, not the constructor.
            Entity<Sim> commanderToBeReplaced = underConstructionComponent.GetCommander(this.mRTSGameMap);

            // If anchor is assigned as the commander, start automatic construction without Engineering
            if (commanderToBeReplaced == anchor)
            {
                // A rate of zero or below counts as upgrading, and no StartConstructOnMapEvent is
                // sent for it.
                ProgressMode buildMode = constructionRate > 0 ? ProgressMode.Constructing : ProgressMode.Upgrading;
                this.UpdateUnderConstructionProgress(entityInConstruction, entityProcess, underConstructionComponent);
                this.SetConstructionProcessState(entityInConstruction, UnderConstructionState.OnMap);

                if (buildMode == ProgressMode.Constructing)
                {
                    Name commanderName = null;
                    this.mRTSGameMap.TryGetOccupyingEntity(underConstructionComponent.OccupyingID, out Entity<Sim> commanderEntity);
                    if (commanderEntity != null)
                    {
                        commanderName = commanderEntity.Attributes.Name;
                    }
                    this.EventManager.QueueEvent(entityInConstruction.RefEntityIDs(), this.EventManager.GetEvent<StartConstructOnMapEvent>(commanderName));
                }
            }
            else
            {
                // The selection must be cleared from the anchor's tracker before re-parenting,
                // otherwise the anchor would start the same target again.
                if (!this.RemoveEntityFromConstructionIDTracker(anchor.GetSafeElementFromBlueprint<ConstructorComponent, Sim>(), entityInConstruction))
                {
                    Debugger.Break();
                    EventPool.ReturnEvent(entityInConstruction.RefEntityIDs(), null, CancelConstructionRequestEvent.Instance);
                    return;
                }

                // Setting the parent pool marks construction as started, which is the condition
                // TryStartConstruction rejects.
                entityInConstruction.IDs.ParentIDPool = anchor.IDs.IDPool;

                this.SetConstructionProcessState(entityInConstruction, UnderConstructionState.Created);
                Commander commander = commanderToBeReplaced.GetSafeElementFromBlueprint<Commander, Sim>();
                this.EventManager.QueueEvent(entityInConstruction.RefEntityIDs(), this.EventManager.GetEvent<StartConstructionEvent>(commander.Attributes));

                this.EventManager.QueueEvent(commanderToBeReplaced.RefEntityIDs(), StopEngineeringEvent.Instance, EventBroadcastScope.SelfOnly);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateUnderConstructionProgress(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, UnderConstructionComponent underConstructionComponent)
        {
            // This is to percentage to add after the UnderConstructionComponent is added.
            Real percentageToAdd = underConstructionComponent.EntityConstructionState == UnderConstructionState.Destroying || underConstructionComponent.IsInProgressBuilding ? -this.mDeltaTime : this.mDeltaTime;

            // Resources are taken from the carrier's cargo first, then the commander's inventory,
            // then the entity's own inventory.
            if (entity.TryGetComponent(out CarrierComponent carrierComponent))
            {
                this.UpdateBuiltPercentage(entity, underConstructionComponent, percentageToAdd, carrierComponent.Cargo, entityProcess);
            }
            else if (this.TryGetInventory(underConstructionComponent.Commander, out Inventory commanderInventory, out _))
            {
                this.UpdateBuiltPercentage(entity, underConstructionComponent, percentageToAdd, commanderInventory, entityProcess);
            }
            else if (this.TryGetInventory(entity, out Inventory investmentInventory, out _))
            {
                this.UpdateBuiltPercentage(entity, underConstructionComponent, percentageToAdd, investmentInventory, entityProcess);
            }
            else
            {
                Debugger.Break();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateBuiltPercentage(Entity<Sim> entity, UnderConstructionComponent underConstructionComponent, Real percentageToAdd, Inventory buildVital, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.UpdateBuildVital(entity, buildVital, underConstructionComponent, percentageToAdd, this.EventManager);

            // Progress freezes at 0 while destroying and at 1 otherwise, so a finished or fully
            // demolished building stops moving.
            if (!(underConstructionComponent.EntityConstructionState == UnderConstructionState.Destroying && underConstructionComponent.CurrentPercentage == 0)
                && !(underConstructionComponent.EntityConstructionState != UnderConstructionState.Destroying && underConstructionComponent.CurrentPercentage >= 1))
            {
                underConstructionComponent.CurrentPercentage += percentageToAdd;
                // The clamp keeps progress in 0 to 1. At 0.98 with a step of 0.05 the result is 1,
                // not 1.03.
                underConstructionComponent.CurrentPercentage = Real.Clamp(underConstructionComponent.CurrentPercentage, Real.Zero, Real.One);
                // If OnMap set once, no longer increase construction progress
                if (underConstructionComponent.MutuallyExclusiveBuildStatesStatus.StateIsActive(MutuallyExclusiveBuildStates.OnMap))
                {
                    // Once OnMap has been set, progress is pinned at full.
                    underConstructionComponent.CurrentPercentage = Real.One;
                }
            }

            if (underConstructionComponent.EntityConstructionState != UnderConstructionState.Created)
            {
                // If MutuallyExclusiveBuildStates.OnMap active, the building is done, change construction state. Also in this state, we don't change the built percentage, don't trigger the percentage updated event.
                if (underConstructionComponent.MutuallyExclusiveBuildStatesStatus.StateIsActive(MutuallyExclusiveBuildStates.OnMap))
                {
                    this.SetConstructionProcessState(entity, UnderConstructionState.Upgrading);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateBuildVital(Entity<Sim> entityUnderConstruction, Inventory buildVital, UnderConstructionComponent underConstructionComponent, Real percentageToAdd, IEventBroadcaster eventBroadcaster)
        {
            if (underConstructionComponent.BuildVitalID != VitalsDefinition.Invalid)
            {
                if (buildVital.TryGetVitalRunningValue(underConstructionComponent.BuildVitalID, out Real value))
                {
                    /* If BuildVital is connected to a inventory, use percentage we added in last delta time, to time build time and get the build vital amount.
                     * Or else, directly deduct from the build vital. */
                    Real amount;
                    bool isInProgressBuilding = underConstructionComponent.IsInProgressBuilding;
                    // An inventory ID of -1 means the build vital is not filtered to one
                    // inventory.
                    bool filterVitalsBuild = underConstructionComponent.BuildVitalInventoryID != -1;
                    bool isDestroying = underConstructionComponent.EntityConstructionState == UnderConstructionState.Destroying;
                    // A demolition is taken to have just started while the percentage is still
                    // exactly 1. The full refund happens only on that frame.
                    bool isDestroyingBuildingJustStarted = isDestroying && underConstructionComponent.CurrentPercentage == 1;
                    if ((!isInProgressBuilding && filterVitalsBuild) || isDestroying)
                    {
                        percentageToAdd = filterVitalsBuild ? (isDestroying ? this.mDeltaTime : -this.mDeltaTime) : percentageToAdd;
                        // The cost is spread over build time. With MaxBuildVitalBasedOnTimeBuild
                        // at 100 and a step of 0.05, the amount is 5.
                        amount = percentageToAdd * underConstructionComponent.Attributes.MaxBuildVitalBasedOnTimeBuild;
                        // If in completion stage, percentage to add to built could be negative meaning used underConstructionComponent.Attributes.MaxBuildVitalBasedOnTimeBuild more than required.
                        if (amount < 0)
                        {
                            if (filterVitalsBuild)
                            {
                                // If filter vitals build is true, the built percentage should always be the completed percentage, so the build vital will always be all.
                                amount += underConstructionComponent.AddedBuildVitalToEntityInConstruction;
                            }
                            else
                            {
                                amount = 0;
                            }
                        }
                        // If in demolishing state, only remove didn't we already removed. to make sure all the build vital has been removed back when demolishing finished
                        else if (isDestroying)
                        {
                            // Demolition refunds everything at once on its first frame and nothing
                            // after that, so the total returned matches what was added.
                            amount = isDestroyingBuildingJustStarted ? -underConstructionComponent.AddedBuildVitalToEntityInConstruction : 0;
                        }
                        else if (underConstructionComponent.AddedBuildVitalToEntityInConstruction + amount > underConstructionComponent.Attributes.MaxBuildVital)
                        {
                            amount = underConstructionComponent.Attributes.MaxBuildVital - underConstructionComponent.AddedBuildVitalToEntityInConstruction;
                        }
                    }
                    else
                    {
                        /* BuildVitalAtStart and CurrentPercentageAtStart are updated in destroying started event processing block. */
                        amount = underConstructionComponent.BuildVitalAtStart * (percentageToAdd / underConstructionComponent.CurrentPercentageAtStart);
                        if (amount > value)
                        {
                            amount = value;
                        }
                    }

                    if (amount != 0)
                    {
                        Vitals vital;
                        if (amount < 0)
                        {
                            vital = new Vitals(underConstructionComponent.BuildVitalID, value - amount);
                        }
                        else
                        {
                            vital = new Vitals(underConstructionComponent.BuildVitalID, value - amount);
                        }

                        // The added total changes only when the inventory change succeeds. A
                        // failure raises a stall event and does not count the amount, so it is
                        // charged again on later frames.
                        ChangeVitalsError changeVitalsError = buildVital.TryChangeVitalsRunningValue(vital);
                        if (changeVitalsError == ChangeVitalsError.None)
                        {
                            underConstructionComponent.AddedBuildVitalToEntityInConstruction += amount;
                        }
                        else
                        {
                            eventBroadcaster.QueueEvent(entityUnderConstruction.RefEntityIDs(), this.EventManager.GetEvent<ConstructionStallEvent>(changeVitalsError));
                        }
                    }
                }
                else
                {
                    Debugger.Break();
                    return;
                }
            }
            else
            {
                // Vital 0 is used when the component has no build vital of its own.
                const int defaultBuildVital = 0;
                if (buildVital.TryGetVitalRunningValue(defaultBuildVital, out Real value))
                {
                    // The start percentage is a divisor here, so a value of zero would make the
                    // amount undefined.
                    Real amount = percentageToAdd / underConstructionComponent.CurrentPercentageAtStart * underConstructionComponent.BuildVitalAtStart;
                    if (underConstructionComponent.AddedBuildVitalToEntityInConstruction + amount > underConstructionComponent.Attributes.MaxBuildVital)
                    {
                        amount = underConstructionComponent.Attributes.MaxBuildVital - underConstructionComponent.AddedBuildVitalToEntityInConstruction;
                    }

                    Vitals vital;
                    if (amount < 0)
                    {
                        vital = new Vitals(defaultBuildVital, value - amount);
                    }
                    else
                    {
                        vital = new Vitals(defaultBuildVital, value - amount);
                    }

                    ChangeVitalsError changeVitalsError = buildVital.TryChangeVitalsRunningValue(vital);
                    if (changeVitalsError == ChangeVitalsError.None)
                    {
                        underConstructionComponent.AddedBuildVitalToEntityInConstruction += amount;
                    }
                    else
                    {
                        eventBroadcaster.QueueEvent(entityUnderConstruction.RefEntityIDs(), this.EventManager.GetEvent<ConstructionStallEvent>(changeVitalsError));
                    }
                }
                else
                {
                    Debugger.Break();
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompleteBuilding(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.AssertUnderConstructionComponent(entity, out UnderConstructionComponent underConstructionComponent);
            if (underConstructionComponent.EntityConstructionState == UnderConstructionState.Destroying)
            {
                if (entity.Attributes is BuildingAttributes buildingAttributes)
                {
                    // This section is copied from EntityLifetimeManager.SetIdleState
                    AudioEventExtensions.RemoveReservation(entity);
                    ObjectPoolRegistry.Singleton.InvokeCreateObject(entity.GetEntityBlueprintDebugName(), EntityBlueprint.Create<NoneEntity>(nameof(DestroyedBuilding)), out var entityStages);
                    Entity<Sim> destroyedBuilding = ((EntityLifetimeStagesTuple<Sim, SimCreationPayload>)entityStages).EntityStages.Final;
                    destroyedBuilding.ChangeAttributes<DestructibleAttributes>(buildingAttributes);
                    entity.CopyEntityIDsTo(destroyedBuilding);
                    destroyedBuilding.IDs.EntityBlueprintName = DestructionType.CompleteDestruction.AsString();

                    // Mark this entity as pending destruction and register it for later removal.
                    // We can not just delete the entity because the stuff we just did have scheduled events
                    // to change this entity, the the scheduled events would throw exceptions.
                    entity.LifetimeCondition = LifetimeCondition.Destroyed;

                    // Unlike the Destroying case in ProcessUnderConstruction, this uses GetElement
                    // without a check, so both entities must carry a SightComponent.
                    SightComponent sightComponent = entity.Blueprint.GetElement<SightComponent>();
                    SightComponent newSightComponent = destroyedBuilding.Blueprint.GetElement<SightComponent>();
                    newSightComponent.SightRect = sightComponent.SightRect;

                    entityProcess.EntityCollection.Remove(entity);
                    entityProcess.EntityCollection.Add(destroyedBuilding);
                    this.EventManager.QueueEvent(destroyedBuilding.RefEntityIDs(), this.EventManager.GetEvent<DestroyedEvent>());

                    FogOfWarComponent fowComponent = destroyedBuilding.Blueprint.GetElement<FogOfWarComponent>();
                    // A new wreck starts unrevealed and shows up only once someone sees it.
                    fowComponent.IsRevealed = false;
                }

                this.DeleteEntity(entity, entityProcess);
            }
            else
            {
                ConstructBuildingOrderComponent constructBuildingOrderComponent = entity.GetSafeElementFromBlueprint<ConstructBuildingOrderComponent, Sim>();
                this.EventManager.QueueEvent(constructBuildingOrderComponent.Commander.CaptureIDSet.RefEntityIDs(), FinishOrderEvent.Instance);

                // Removing the component takes the entity out of this processor's pass from then
                // on.
                entity.Blueprint.RemoveElement<UnderConstructionComponent>();

                //The carrier and barracks will get our parent, finish processing on this construction is done as nothing happens for our parent.
                CaptureIDSet captureIDSet = entity.IDs;
                // Resetting the parent pool ends the link to the anchor set when construction
                // started.
                captureIDSet.ParentIDPool = IDPoolRegistry.Instance.INVALID;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDeployerEntity(Entity<Sim> commanderEntity, EntityBlueprint deployerEBP, Vector3 constructPosition, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            ObjectPoolRegistry.Singleton.InvokeCreateObject(commanderEntity.GetEntityBlueprintDebugName(), deployerEBP, out var entityStages);
            Entity<Sim> deployerEntity = ((EntityLifetimeStagesTuple<Sim, SimCreationPayload>)entityStages).EntityStages.Final;
            TransformComponent commanderTransformComponent = commanderEntity.Blueprint.GetElement<TransformComponent>();

            TransformComponent deployerTransformComponent = deployerEntity.Blueprint.GetElement<TransformComponent>();
            // The 3D position maps to the 2D map, with X kept and Z used as the second coordinate.
            // Height is dropped.
            deployerTransformComponent.Position = Vector2.Create(constructPosition.X, constructPosition.Z);
            deployerTransformComponent.Rotation = commanderTransformComponent.Rotation;
            entityProcess.EntityCollection.Add(deployerEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddCancelConstructionRequest(CancelConstructionRequest request)
        {
            this.mCancelConstructionRequests.Add(request);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartConstructionRequestEventHandler(StartConstructionRequestEvent ev)
        {
            Entity<Sim> constructor = ev.Entity;

            // Check parent to make sure it's the one we need to replace.
            if (this.mRTSGameMap.CheckParentChildRelationship(constructor, out _))
            {
                this.mStartConstructionRequests.Add(constructor);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelConstructionRequestEventHandler(CancelConstructionRequestEvent ev)
        {
            CancelConstructionRequest cancelRequest = new(ev.Constructor);
            this.mCancelConstructionRequests.Add(cancelRequest);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        private void AssertAnchorIsCorrect(Entity<Sim> entityInConstruction, Entity<Sim> anchor, ConstructionAttributes constructionAttributes)
        {
            if (!AssertCanBe(anchor.Attributes, constructionAttributes))
            {
                Debugger.Break();
                return;
            }

            if (this.mRTSGameMap.IsEntityAssetOccupyingID(entityInConstruction, out int id))
            {
                if (id != anchor.EntityID)
                {
                    Debugger.Break();
                }
            }
        }

        #region DependencyManagement
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            this.mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            this.mGameAttributes = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            this.mRTSGameMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            this.mRTSGameMap = default;
        }
        #endregion // DependencyManagement
    }
}
