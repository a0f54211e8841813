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
    /// before the per-entity pass runs. A constructor asked to build its next queued site
    /// (StartNextQueuedConstructionRequestEvent) takes it from its queue and asks to start it; a
    /// started site goes into its Construction stage and is built at its constructor's rate over
    /// the blueprint's construction time, and once fully built it is Completed and told
    /// (ConstructionFinishedEvent).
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

        /// <summary>
        /// The entity process the requests are handled through, from OnInitialize on.
        /// </summary>
        private EntityProcess<Sim, SimCreationPayload> EventManager { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnderConstructionProcessor()
            : base(SimProfilerCategory.Construction, nameof(UnderConstructionProcessor))
        {
            this.mProcessUnderConstructionDelegate = this.ProcessUnderConstruction;
        }

        /// Initializes the EntityProcess by recording the component type requirements for subsequent
        /// invocations of <see cref="DoProcess"/>.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            this.EventManager = entityProcess;
            UnderConstructionComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            ConstructorComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Handlers are removed again in OnShutdown. Adding them twice would queue every
            // request twice.
            this.EventManager.AddHandler<StartConstructionRequestEvent>(this.StartConstructionRequestEventHandler);
            this.EventManager.AddHandler<CancelConstructionRequestEvent>(this.CancelConstructionRequestEventHandler);
            this.EventManager.AddHandler<StartNextQueuedConstructionRequestEvent>(this.StartNextQueuedConstructionRequestEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnShutdown(entityProcess);

            this.EventManager.RemoveHandler<StartConstructionRequestEvent>(this.StartConstructionRequestEventHandler);
            this.EventManager.RemoveHandler<CancelConstructionRequestEvent>(this.CancelConstructionRequestEventHandler);
            this.EventManager.RemoveHandler<StartNextQueuedConstructionRequestEvent>(this.StartNextQueuedConstructionRequestEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The fixed logic frame delta is used as the progress step, so one frame adds the same
            // time however long it actually took.
            Real gameDelta = ((SimulationBase)entityProcess).Settings.DeltaTime;
            // We use fixed delta time here, because we don't want to adjust the construction percent every delay.
            this.mDeltaTime = gameDelta;

            // Starts are handled before cancels. A start and a cancel for the same constructor in
            // one frame therefore end with the cancel winning.
            this.ProcessStartConstructionRequests(entityProcess);

            this.ProcessCancelConstruction(entityProcess);

            // The per-entity pass runs last so it sees the states set by the start and cancel
            // steps in this same frame.
            entityProcess.EntitySystem.Query().HasAll<UnderConstructionComponent>().Do(this.mProcessUnderConstructionDelegate, entityProcess, consistencyRecord);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessStartConstructionRequests(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            foreach (Entity<Sim> constructor in this.mStartConstructionRequests)
            {
                // A constructor with no ConstructorComponent cannot pick a target, so its request
                // is dropped.
                if (!constructor.TryGetComponent(out ConstructorComponent constructorComponent))
                {
                    Debugger.Break();
                    continue;
                }

                Entity<Sim> entityToConstruct = constructorComponent.CurrentEntityToConstruct;

                if (entityToConstruct.IsValid)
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
                this.EventManager.Post(CancelConstructionRequestEvent.GetEvent(constructor, entityToConstruct));
                return;
            }

            // A site in its Construction stage has already started, and starting it again would
            // count its constructor twice.
            if (GetLifetimeStage(entityToConstruct) != ConstructionHelper.kGhostStage)
            {
                Debugger.Break();
                this.EventManager.Post(CancelConstructionRequestEvent.GetEvent(constructor, entityToConstruct));
                return;
            }

            #region CommanderCheck
            // With no commander to replace, the selection is dropped from the tracker so later
            // frames do not retry it.
            Entity<Sim> commanderToBeReplaced = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(constructor);
            if (!commanderToBeReplaced.IsValid)
            {
                // The constructor doesn't have a commander.
                // The constructor is probably already been destroyed for other reasons. 
                // Since it doesn't have a commander, its constructor components won't exist, and its ConstructorComponent reference is be null.
                this.RemoveEntityFromConstructionIDTracker(constructorComponent, entityToConstruct);
                return;
            }

            // A site without a position isn't placed on the map yet.
            if (!entityToConstruct.Has<PositionComponent>())
            {
                // The selection stays in the tracker, so the start is tried again on a later
                // request.
                return;
            }

            // The site builds at the constructor's own rate.
            Real constructionRate = constructorComponent.Attributes.ConstructionRate;
            this.StartConstruction(entityToConstruct, constructor, constructionRate, entityProcess);
            #endregion CommanderCheck
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RemoveEntityFromConstructionIDTracker(ConstructorComponent constructorComponent, Entity<Sim> entityToRemove)
        {
            bool canRemove = constructorComponent.CurrentEntityToConstruct == entityToRemove;
            if (canRemove)
            {
                constructorComponent.CurrentEntityToConstruct = Entity<Sim>.None;
            }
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
                if (!constructor.TryGetComponent(out ConstructorComponent constructorComponent))
                {
                    // A request that names only the site cancels it for everyone building it.
                    this.CancelConstructionOfSite(request.EntityInConstruction, entityProcess);
                    continue;
                }

                Entity<Sim> entityInConstruction = constructorComponent.CurrentEntityToConstruct;
                if (entityInConstruction.IsValid)
                {
                    this.CancelConstruction(constructor, entityInConstruction, entityProcess);
                }
            }

            this.mCancelConstructionRequests.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelConstruction(Entity<Sim> constructor, Entity<Sim> entityInConstruction, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // GetComponent is used without a check here, because ProcessCancelConstruction has
            // already confirmed that this component exists.
            ConstructorComponent constructorComponent = constructor.GetComponent<ConstructorComponent>();
            this.RemoveEntityFromConstructionIDTracker(constructorComponent, entityInConstruction);

            this.AssertUnderConstructionComponent(entityInConstruction, out UnderConstructionComponent underConstructionComponent);

            /* Since the onConstruction state for both buildings on map or deployer,
             * so that the deployable asset can't be changed back to the state before construction started. */
            bool deployableAssetStateCanRevert = underConstructionComponent.ConstructionAttributes?.DeployerBlueprint?.Resolved == null;
            if (deployableAssetStateCanRevert)
            {
                // What was paid for the site goes back to its payers, once.
                GameAttributes.RefundInvoices(underConstructionComponent.OriginalInvoices);
                InventoryInvoice<Sim>.Release(underConstructionComponent.OriginalInvoices);
            }

            // Remove any occurrence from the destination stage from the list.
            underConstructionComponent.BeingConstructedBy.Remove(constructor);
            // If the list is empty which means no one else is constructing this building, trigger entity immediately deletion.
            if (underConstructionComponent.BeingConstructedBy.Count == 0)
            {
                // If the entity in construction is their own commander, make its commander to zero, to avoid be returned to commander it is constructed by.
                if (underConstructionComponent.Commander == constructor)
                {
                    // Clearing the commander stops the deleted entity from being handed back to
                    // the constructor that is cancelling.
                    underConstructionComponent.Commander = Entity<Sim>.None;
                }
                this.DeleteEntity(entityInConstruction, entityProcess);
            }
            else if (underConstructionComponent.Commander == constructor)
            {
                // If commander is set to be the constructor, we switch it to be someone else in the BeingConstructedBy list, for control, will use first item in this list.
                Entity<Sim> anotherConstructor = underConstructionComponent.BeingConstructedBy[0];
                underConstructionComponent.Commander = anotherConstructor;
            }

            // The constructor moves on to its next queued site in both branches, whether or not
            // the building survives.
            this.EventManager.Post(StartNextQueuedConstructionRequestEvent.GetEvent(constructor, null));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessUnderConstruction(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            this.AssertUnderConstructionComponent(entity, out UnderConstructionComponent underConstructionComponent);

            // Only a started site makes progress: a ghost waits for its constructor to start it.
            if (GetLifetimeStage(entity) != EntityLifetimeStage.Construction)
            {
                return;
            }

            this.UpdateUnderConstructionProgress(entity, entityProcess, underConstructionComponent);
            consistencyRecord.AddElement(sBuiltPercentageLabel, (int)underConstructionComponent.BuiltPercentage.RawValue);

            if (underConstructionComponent.BuiltPercentage >= Real.One)
            {
                this.CompleteBuilding(entity, entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartConstruction(Entity<Sim> entityInConstruction, Entity<Sim> anchor, Real constructionRate, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.AssertUnderConstructionComponent(entityInConstruction, out UnderConstructionComponent underConstructionComponent);

            // The constructor building the site is its commander for control; others may join.
            underConstructionComponent.ConstructionRate = constructionRate;
            underConstructionComponent.BeingConstructedBy.Add(anchor);
            underConstructionComponent.Commander = anchor;

            // The ghost becomes a site in its Construction stage, and the start is told.
            entityProcess.UpdateEntityLifetimeStage(entityInConstruction, EntityLifetimeStage.Construction);
            this.EventManager.Post(ConstructionStartedEvent.GetEvent(entityInConstruction));

            // The construction's deployer is spawned as soon as construction begins.
            EntityBlueprint deployerBlueprint = underConstructionComponent.ConstructionAttributes?.DeployerBlueprint?.Resolved;
            if (deployerBlueprint != null)
            {
                this.CreateDeployerEntity(anchor, deployerBlueprint, PositionComponent.GetPosition3(entityInConstruction), entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateUnderConstructionProgress(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, UnderConstructionComponent underConstructionComponent)
        {
            // This is to percentage to add after the UnderConstructionComponent is added: the
            // frame's share of the construction time at the constructor's rate. A construction
            // time of zero builds the site at once.
            Real constructionTime = underConstructionComponent.ConstructionAttributes != null ? underConstructionComponent.ConstructionAttributes.ConstructionTime : Real.Zero;
            Real percentageToAdd = constructionTime > Real.Zero ? this.mDeltaTime * underConstructionComponent.ConstructionRate / constructionTime : Real.One;

            this.UpdateBuiltPercentage(entity, underConstructionComponent, percentageToAdd, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateBuiltPercentage(Entity<Sim> entity, UnderConstructionComponent underConstructionComponent, Real percentageToAdd, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Progress freezes at 1, so a finished building stops moving.
            if (underConstructionComponent.BuiltPercentage < Real.One)
            {
                underConstructionComponent.BuiltPercentage += percentageToAdd;
                // The clamp keeps progress in 0 to 1. At 0.98 with a step of 0.05 the result is 1,
                // not 1.03.
                underConstructionComponent.BuiltPercentage = Real.Clamp(underConstructionComponent.BuiltPercentage, Real.Zero, Real.One);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CompleteBuilding(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            this.AssertUnderConstructionComponent(entity, out UnderConstructionComponent underConstructionComponent);

            // What was paid for the site is spent.
            InventoryInvoice<Sim>.Release(underConstructionComponent.OriginalInvoices);

            // Its constructors are done with it and move on to their next queued sites.
            for (int i = 0; i < underConstructionComponent.BeingConstructedBy.Count; ++i)
            {
                Entity<Sim> constructor = underConstructionComponent.BeingConstructedBy[i];
                if (constructor.TryGetComponent(out ConstructorComponent constructorComponent))
                {
                    this.RemoveEntityFromConstructionIDTracker(constructorComponent, entity);
                    this.EventManager.Post(StartNextQueuedConstructionRequestEvent.GetEvent(constructor, null));
                }
            }

            // Removing the component takes the entity out of this processor's pass from then
            // on.
            entity.RemoveComponent<UnderConstructionComponent>();
            underConstructionComponent.Release();

            entityProcess.UpdateEntityLifetimeStage(entity, EntityLifetimeStage.Completed);
            this.EventManager.Post(ConstructionFinishedEvent.GetEvent(entity));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDeployerEntity(Entity<Sim> commanderEntity, EntityBlueprint deployerEBP, Vector3 constructPosition, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(commanderEntity);
            // The deployer stands at the construction position and faces the way the commander
            // entity faces.
            entityProcess.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = deployerEBP.Name,
                Blueprint = deployerEBP,
                LifetimeStage = EntityLifetimeStage.Completed,
                CreationPayload = new SimCreationPayload
                {
                    CommanderEntity = commander,
                    ParentEntity = commander,
                    HasPosition = true,
                    Position = constructPosition,
                    HasOrientation = true,
                    Orientation = OrientationComponent.GetOrientation2(commanderEntity),
                },
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddCancelConstructionRequest(CancelConstructionRequest request)
        {
            this.mCancelConstructionRequests.Add(request);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartConstructionRequestEventHandler(StartConstructionRequestEvent ev)
        {
            Entity<Sim> constructor = ev.Constructor;

            // Check the constructor has a site to start.
            if (constructor.TryGetComponent(out ConstructorComponent constructorComponent) && constructorComponent.CurrentEntityToConstruct.IsValid)
            {
                this.mStartConstructionRequests.Add(constructor);
            }
        }

        /// <summary>
        /// The constructor's next queued site becomes the one it builds (unless it is building
        /// one), the requester learns its ID, and its start is asked for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartNextQueuedConstructionRequestEventHandler(StartNextQueuedConstructionRequestEvent ev)
        {
            Entity<Sim> constructor = ev.Constructor;
            if (!constructor.TryGetComponent(out ConstructorComponent constructorComponent) || constructorComponent.CurrentEntityToConstruct.IsValid)
            {
                return;
            }

            // Queued sites that went away meanwhile are skipped.
            while (!constructorComponent.EntityToConstructQueue.IsEmpty && !constructorComponent.EntityToConstructQueue[0].IsValid)
            {
                constructorComponent.EntityToConstructQueue.RemoveAt(0);
            }
            if (constructorComponent.EntityToConstructQueue.IsEmpty)
            {
                return;
            }

            // Remove from queue and dictionary, update current.
            Entity<Sim> construction = constructorComponent.EntityToConstructQueue[0];
            uint constructionID = ConstructionIDComponent.GetConstructionID(construction);
            constructorComponent.ConstructionIDToQueuedEntity.Remove(constructionID);
            constructorComponent.EntityToConstructQueue.RemoveAt(0);
            constructorComponent.CurrentEntityToConstruct = construction;
            ev.OverrideConstructionID?.Invoke(constructionID);

            this.EventManager.Post(StartConstructionRequestEvent.GetEvent(constructor));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelConstructionRequestEventHandler(CancelConstructionRequestEvent ev)
        {
            CancelConstructionRequest cancelRequest = ev.Request;
            this.mCancelConstructionRequests.Add(cancelRequest);
        }

        /// <summary>
        /// A site cancelled on its own is cancelled for every constructor building it; a ghost
        /// nobody builds yet goes at once, its payment refunded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelConstructionOfSite(Entity<Sim> entityInConstruction, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (!entityInConstruction.TryGetComponent(out UnderConstructionComponent underConstructionComponent))
            {
                return;
            }

            if (underConstructionComponent.BeingConstructedBy.Count == 0)
            {
                GameAttributes.RefundInvoices(underConstructionComponent.OriginalInvoices);
                InventoryInvoice<Sim>.Release(underConstructionComponent.OriginalInvoices);
                this.DeleteEntity(entityInConstruction, entityProcess);
                return;
            }

            for (int i = underConstructionComponent.BeingConstructedBy.Count - 1; i >= 0; --i)
            {
                this.CancelConstruction(underConstructionComponent.BeingConstructedBy[i], entityInConstruction, entityProcess);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteEntity(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (entity.TryGetComponent(out UnderConstructionComponent underConstructionComponent))
            {
                entity.RemoveComponent<UnderConstructionComponent>();
                underConstructionComponent.Release();
            }
            entityProcess.DespawnEntity(entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssertUnderConstructionComponent(Entity<Sim> entity, out UnderConstructionComponent underConstructionComponent)
        {
            underConstructionComponent = entity.GetComponent<UnderConstructionComponent>();
            Debug.Assert(underConstructionComponent != null, "The entity is not under construction.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EntityLifetimeStage GetLifetimeStage(Entity<Sim> entity)
        {
            EntityInitializationComponent<Sim> initialization = entity.GetComponent<EntityInitializationComponent<Sim>>();
            return initialization != null ? initialization.CurrentLifetimeStage : EntityLifetimeStage.None;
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
