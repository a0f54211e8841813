/*
 * Maintains trigger volumes on simulation entities and reports which positioned entities enter or
 * leave them each pass. Add and remove requests arrive as events and are queued, then applied at
 * the start of DoProcess; owner shutdown and despawn remove an owner's volumes at once. DoProcess
 * then gathers the owners and re-indexes them in TriggerVolumeSpatialGrid at their current
 * positions. It swaps each volume's two contents buffers, fills the current buffers by querying
 * the grid around every positioned entity and testing distance, height and filter, and finally
 * diffs the buffers to run callbacks and post events. Volume objects come from a StackPool and
 * return to it on removal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    /// <summary>
    /// Tracks which entities stand inside each trigger volume. Every frame the volumes are
    /// indexed by their owners' positions, each positioned entity is tested against the volumes
    /// near it, and the entities that came in since the last frame run the volume's enter
    /// callback, those that left its exit callback; both changes are told as
    /// TriggerVolumeContentsModifiedEvent (for the processors) and TriggerVolumeContentsModified
    /// (for the scripts).
    /// </summary>
    public sealed class TriggerVolumeProcessor : SimProcessorBase, IUse<RTSGameMap> {
        static readonly Name kTriggerVolumes;
        static readonly Name kTriggerVolumePositionsName;
        static readonly Name kTriggerVolumeContainedEntitiesName;

        /// <summary>
        /// Initial capacity for the owner scratchpads and for each new volume's two contents
        /// collections.
        /// </summary>
        const int kTriggerVolumeEstimate = 50;
        const int kTriggerVolumePoolSize = 200;
        const int kTriggerVolumeModificationsEstimate = 10;

        TriggerVolumeSpatialGrid mSpatialGrid;
        EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        /// <summary>
        /// Set by Bind. When null, height checks and map-bounds checks are skipped, and a grid
        /// created then has cells one unit wide.
        /// </summary>
        GridRect mGridRect;
        HeightGridLayer mHeightGridLayer;
        /// <summary>
        /// Reused by ProcessTriggerables to hold the grid query results for one entity at a time.
        /// </summary>
        readonly Collection<Entity<Sim>> mTriggerVolumeScratchpad;
        /// <summary>
        /// Owners gathered at the start of each pass; the three later stages all walk this
        /// snapshot.
        /// </summary>
        readonly Collection<Entity<Sim>> mTriggerVolumeOwnersScratchpad;
        /// <summary>
        /// Requests queued by event handlers and applied at the start of DoProcess, additions
        /// before removals.
        /// </summary>
        readonly List<KeyValuePair<Entity<Sim>, TriggerVolume>> mVolumesToAdd;
        readonly List<KeyValuePair<Entity<Sim>, string>> mVolumesToRemove;
        readonly StackPool<TriggerVolume> mTriggerVolumePool;
        /// <summary>
        /// Bound once in the constructor and invoked from DoProcess for each owner or positioned
        /// entity.
        /// </summary>
        readonly Action<Entity<Sim>, IConsistencyRecord> mUpdateTriggerVolumeHashRectDelegate;
        readonly Action<Entity<Sim>> mSwapTriggerVolumeBuffersDelegate;
        readonly Action<Entity<Sim>> mProcessTriggerablesDelegate;
        readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTriggerVolumeActionsDelegate;

        [MethodImpl(NoInlining)]
        public TriggerVolumeProcessor() {
            mTriggerVolumeScratchpad = new Collection<Entity<Sim>>(kTriggerVolumeEstimate);
            mTriggerVolumeOwnersScratchpad = new Collection<Entity<Sim>>(kTriggerVolumeEstimate);
            mVolumesToAdd = new List<KeyValuePair<Entity<Sim>, TriggerVolume>>(kTriggerVolumeModificationsEstimate);
            mVolumesToRemove = new List<KeyValuePair<Entity<Sim>, string>>(kTriggerVolumeModificationsEstimate);
            mTriggerVolumePool = new StackPool<TriggerVolume>(kTriggerVolumePoolSize);
            mUpdateTriggerVolumeHashRectDelegate = UpdateTriggerVolumeHashRect;
            mSwapTriggerVolumeBuffersDelegate = SwapTriggerVolumeBuffers;
            mProcessTriggerablesDelegate = ProcessTriggerables;
            mProcessTriggerVolumeActionsDelegate = ProcessTriggerVolumeActions;
        }

        [MethodImpl(AggressiveInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            mEntityProcess = entityProcess;
            // Sized from mGridRect as it is now, so the map must already be bound for cells to
            // scale with it. A later Bind changes the height and bounds checks but not the cell
            // width.
            mSpatialGrid = TriggerVolumeSpatialGrid.Create(mGridRect);

            // Init singleton components
            TriggerVolumeComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Register events
            var unitManager = entityProcess;
            unitManager.AddHandler<AddTriggerVolumeEvent>(OnAddTriggerVolume);
            unitManager.AddHandler<RemoveTriggerVolumeEvent>(OnRemoveTriggerVolume);
            unitManager.AddHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            unitManager.AddHandler<TriggerEntityDespawnEvent>(OnTriggerEntityDespawnEvent);
        }

        [MethodImpl(AggressiveInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            var unitManager = entityProcess;
            unitManager.RemoveHandler<AddTriggerVolumeEvent>(OnAddTriggerVolume);
            unitManager.RemoveHandler<RemoveTriggerVolumeEvent>(OnRemoveTriggerVolume);
            unitManager.RemoveHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            unitManager.RemoveHandler<TriggerEntityDespawnEvent>(OnTriggerEntityDespawnEvent);

            TriggerVolumeComponent.ShutdownPooledComponentID();

            mEntityProcess = null;
            mHeightGridLayer = null;
            mGridRect = default;
            mSpatialGrid = null;
            mVolumesToAdd.Clear();
            mVolumesToRemove.Clear();
        }

        /// <summary>
        /// The volume is built from the request now and joins its owner's component at the start
        /// of the next pass.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        public void OnAddTriggerVolume(AddTriggerVolumeEvent ev) {
            // A reused volume keeps the collections it had, which were emptied on removal; only a
            // fresh one gets new ones.
            var volume = mTriggerVolumePool.Reserve();
            volume.CurrentFrameTriggeringEntities = volume.CurrentFrameTriggeringEntities ?? new Collection<Entity<Sim>>(kTriggerVolumeEstimate);
            volume.LastFrameTriggeringEntities = volume.LastFrameTriggeringEntities ?? new Collection<Entity<Sim>>(kTriggerVolumeEstimate);
            volume.Name = ev.TriggerVolumeName;
            volume.Radius = ev.Radius;
            volume.HeightConstraint = ev.HeightConstraint;
            volume.Filter = ev.Filter;
            volume.OnEntered = ev.OnEntered;
            volume.OnExited = ev.OnExited;
            volume.TriggerOnce = ev.TriggerOnce;
            // Duplicate names and invalid owners are detected only when this entry is applied, and
            // the volume then goes back to the pool.
            mVolumesToAdd.Add(new KeyValuePair<Entity<Sim>, TriggerVolume>(ev.TriggerVolumeOwner, volume));
        }

        [MethodImpl(AggressiveInlining)]
        public void OnRemoveTriggerVolume(RemoveTriggerVolumeEvent ev) => mVolumesToRemove.Add(new KeyValuePair<Entity<Sim>, string>(ev.TriggerVolumeOwner, ev.TriggerVolumeName));

        [MethodImpl(AggressiveInlining)]
        public void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev) {
            // Only the move to Shutdown matters; every other stage change is ignored.
            if(ev.NewStage != EntityLifetimeStage.Shutdown) { return; }

            RemoveAllVolumes(ev.UpdatedEntity);
        }

        /// <summary>
        /// An owner that is despawned takes its volumes out of the grid before it goes.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        public void OnTriggerEntityDespawnEvent(TriggerEntityDespawnEvent ev) => RemoveAllVolumes(ev.EntityToDespawn);

        [MethodImpl(AggressiveInlining)]
        void RemoveAllVolumes(Entity<Sim> entityToRemove) {
            if(!entityToRemove.TryGetComponent(out TriggerVolumeComponent component)) { return; }

            var volumes = component.ActiveTriggerVolumes;
            // Walks from the end so each RemoveAt leaves the indices still to be visited
            // unchanged. The last removal also takes the owner out of the grid.
            for(var index = volumes.Count - 1; index >= 0; --index) {
                this.RemoveVolumeFromComponent(entityToRemove, component, volumes[index], index);
            }
        }

        [MethodImpl(AggressiveInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            // Apply queued volume additions and removals.
            for(var i = 0; i < mVolumesToAdd.Count; ++i) {
                // Applied before the owners are gathered, so a volume added since the last pass is
                // indexed and tested in this one.
                AddVolumeToComponent(mVolumesToAdd[i].Key, mVolumesToAdd[i].Value);
            }
            mVolumesToAdd.Clear();

            for(var i = 0; i < mVolumesToRemove.Count; ++i) {
                RemoveVolumeFromComponent(mVolumesToRemove[i].Key, mVolumesToRemove[i].Value);
            }
            mVolumesToRemove.Clear();

            // The owners are gathered first, since a volume that triggers once leaves its owner's
            // component while the owners are walked.
            mTriggerVolumeOwnersScratchpad.Clear();
            // An owner whose volumes were all removed keeps the component and is still gathered
            // here.
            foreach(var owner in entityProcess.EntitySystem.Query().HasAll<TriggerVolumeComponent>()) {
                mTriggerVolumeOwnersScratchpad.Add(owner);
            }

            // Update SpatialGrid.
            for(var i = 0; i < mTriggerVolumeOwnersScratchpad.Count; ++i) {
                // Must come before the triggerable queries so they see this pass's owner positions
                // and radii.
                mUpdateTriggerVolumeHashRectDelegate(mTriggerVolumeOwnersScratchpad[i], consistencyRecord);
            }

            // Swap the buffers of the trigger volumes.
            for(var i = 0; i < mTriggerVolumeOwnersScratchpad.Count; ++i) {
                // Must come before the queries, which add to CurrentFrameTriggeringEntities that
                // this swap empties.
                mSwapTriggerVolumeBuffersDelegate(mTriggerVolumeOwnersScratchpad[i]);
            }

            //Get > 0 entities inside each volume using the SpatialGrid.
            foreach(var triggerable in entityProcess.EntitySystem.Query().HasAll<PositionComponent>()) {
                // Every entity with a position is tested, including owners against the volumes of
                // other owners.
                mProcessTriggerablesDelegate(triggerable);
            }

            //Trigger volumes with entities in their OnEnter,OnExit collections
            for(var i = 0; i < mTriggerVolumeOwnersScratchpad.Count; ++i) {
                // Runs last, once every volume's current contents for this pass are complete.
                mProcessTriggerVolumeActionsDelegate(mTriggerVolumeOwnersScratchpad[i], consistencyRecord);
            }
        }

        [MethodImpl(AggressiveInlining)]
        void RemoveVolumeFromComponent(Entity<Sim> volumeOwner, string volumeName) {
            if(!volumeOwner.TryGetComponent(out TriggerVolumeComponent component)) { return; }

            var volumes = component.ActiveTriggerVolumes;
            for(var volumeIndexToRemove = 0; volumeIndexToRemove < volumes.Count; ++volumeIndexToRemove) {
                var volumeToRemove = volumes[volumeIndexToRemove];
                if(!volumeToRemove.Name.Equals(volumeName)) { continue; }

                RemoveVolumeFromComponent(volumeOwner, component, volumeToRemove, volumeIndexToRemove);
                return;
            }
        }

        [MethodImpl(AggressiveInlining)]
        void RemoveVolumeFromComponent(Entity<Sim> volumeOwner, TriggerVolumeComponent component, TriggerVolume volumeToRemove, int indexToRemove) {
            // The volume sits in this list at indexToRemove; each caller finds that index from the
            // same list just before calling.
            var volumes = component.ActiveTriggerVolumes;

            // Remove from the Volumes component
            volumes.RemoveAt(indexToRemove);

            // The owner leaves the SpatialGrid with its last volume.
            if(volumes.Count < 1) {
                // The grid removes the owner by entity; the rect argument is not read.
                mSpatialGrid.RemoveTriggerVolumeEntity(volumeOwner, component.SpatialGridRect);
                component.SpatialGridRect = Rect.Zero;
            }

            // Emptied and unhooked before going back to the pool, so a pooled volume holds no
            // entities or callbacks. Its collections stay with it for reuse by OnAddTriggerVolume.
            volumeToRemove.CurrentFrameTriggeringEntities.Clear();
            volumeToRemove.LastFrameTriggeringEntities.Clear();
            volumeToRemove.OnEntered = null;
            volumeToRemove.OnExited = null;
            volumeToRemove.Filter = null;
            mTriggerVolumePool.Release(volumeToRemove);
        }

        /// <summary>
        /// A second volume of the same name on one owner is dropped, since the component keys its
        /// volumes by name.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        void AddVolumeToComponent(Entity<Sim> volumeOwner, TriggerVolume volume) {
            // An owner that became invalid before the queue was applied gets no volume, and the
            // reserved volume goes straight back.
            if(!volumeOwner.IsValid) {
                mTriggerVolumePool.Release(volume);
                return;
            }

            var component = GetOrAttachTriggerVolumesComponent(volumeOwner);
            if(component.ActiveTriggerVolumes.Contains(volume.Name)) {
                mTriggerVolumePool.Release(volume);
                return;
            }

            // Add to the Volumes component
            component.ActiveTriggerVolumes.Add(volume);

            // Add to SpatialGrid
            if(volumeOwner.TryGetComponent(out PositionComponent position)) {
                // Indexes the owner under this volume's radius only; the
                // UpdateTriggerVolumeHashRect call later in the same pass replaces that with the
                // largest radius. An owner without a position is not indexed here.
                component.SpatialGridRect = mSpatialGrid.AddTriggerVolumeEntity(volumeOwner, position.Position2, volume.Radius);
            }
        }

        [MethodImpl(AggressiveInlining)]
        TriggerVolumeComponent GetOrAttachTriggerVolumesComponent(Entity<Sim> entity) {
            if(entity.TryGetComponent(out TriggerVolumeComponent component)) {
                return component;
            }

            // The component comes from the component pool rather than being constructed here.
            component = entity.AddComponent(TriggerVolumeComponent.Reserve());
            Assert.That(component != null);
            return component;
        }

        /// <summary>
        /// The owner is indexed at its current position under the radius of its largest volume;
        /// an owner without a position covers no ground.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        void UpdateTriggerVolumeHashRect(Entity<Sim> entity, IConsistencyRecord consistencyRecord) {
            var component = entity.GetComponent<TriggerVolumeComponent>();

            if(component == null || !entity.TryGetComponent(out PositionComponent position)) { return; }

            var components = component.ActiveTriggerVolumes;
            // Example: volumes of radius 3 and 8 give 8, and the grid returns a 16 by 16 rect. An
            // owner with no volumes left gets radius zero.
            var radius = Real.Zero;
            for(var index = 0; index < components.Count; ++index) {
                var volume = components[index];
                radius = Real.Max(radius, volume.Radius);
            }

            var oldVolumeRect = component.SpatialGridRect;
            var currentPosition = position.Position2;
            // The grid ignores the old rect and moves the owner by entity.
            component.SpatialGridRect = mSpatialGrid.UpdateTriggerVolumeEntity(entity, oldVolumeRect, currentPosition, radius);
        }

        /// <summary>
        /// Last frame's contents are what this frame is compared with; this frame's start empty.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        void SwapTriggerVolumeBuffers(Entity<Sim> entity) {
            // Swap buffers on trigger volume
            var volumes = entity.GetComponent<TriggerVolumeComponent>().ActiveTriggerVolumes;
            // GetComponent is not null-checked here because nothing between gathering the owners
            // and this loop removes their components.
            for(var index = 0; index < volumes.Count; ++index) {
                var volume = volumes[index];
                var last = volume.LastFrameTriggeringEntities;
                // The two collections trade places by reference, so nothing is allocated or
                // copied. Example: last {A} and current {A, B} become last {A, B} and current
                // empty.
                volume.LastFrameTriggeringEntities = volume.CurrentFrameTriggeringEntities;
                volume.CurrentFrameTriggeringEntities = last;
                volume.CurrentFrameTriggeringEntities.Clear();
            }
        }

        /// <summary>
        /// Entities inside now and not last frame entered; those inside last frame and not now
        /// left. A volume that triggers once runs for the first entity that enters it and is then
        /// removed.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        void ProcessTriggerVolumeActions(Entity<Sim> entity, IConsistencyRecord consistencyRecord) {
            if(!entity.TryGetComponent(out TriggerVolumeComponent component)) { return; }

            var triggerVolumeOwner = entity;
            if(!triggerVolumeOwner.IsValid) { return; }

            // Holds the volumes that trigger once and fired this pass; they are removed after
            // every callback has run.
            var removeVolumes = new List<TriggerVolume>();

            // The callbacks may add, remove or despawn volumes, so the changes of every volume
            // are gathered before any callback runs.
            var volumes = new List<TriggerVolume>(component.ActiveTriggerVolumes);
            // Each entry keeps the volume's name and callback as they were when gathered, so
            // changes made to the volume during callbacks do not alter it.
            var changes = new List<(string Name, IParameterizedActionDelegate<Entity<Sim>> Callback, Entity<Sim> Entity, bool Entering)>();
            for(var index = 0; index < volumes.Count; ++index) {
                var volumeElement = volumes[index];

                if(volumeElement == null) { continue; }

                // Unit Entities.
                var refreshes = volumeElement.CurrentFrameTriggeringEntities;
                // Example: last {A, B} and current {B, C} record C as entering here and A as
                // exiting below; B, found in both, records nothing.
                for(int i = 0; i < refreshes.Count; ++i) {
                    var triggerableEntity = refreshes[i];
                    if(volumeElement.LastFrameTriggeringEntities.Contains(triggerableEntity)) { continue; }

                    changes.Add((volumeElement.Name, volumeElement.OnEntered, triggerableEntity, true));

                    //Handle removal designated by the volume.
                    if(volumeElement.TriggerOnce) {
                        // Only the first new entity is recorded, and the volume's exits are
                        // skipped for this pass.
                        removeVolumes.Add(volumeElement);
                        break;
                    }
                }

                if(removeVolumes.Contains(volumeElement)) { continue; }

                refreshes = volumeElement.LastFrameTriggeringEntities;
                for(int i = 0; i < refreshes.Count; ++i) {
                    var triggerableEntity = refreshes[i];
                    if(volumeElement.CurrentFrameTriggeringEntities.Contains(triggerableEntity)) { continue; }
                    // An entity that is no longer valid gets no exit callback or event.
                    if(!triggerableEntity.IsValid) { continue; }

                    changes.Add((volumeElement.Name, volumeElement.OnExited, triggerableEntity, false));
                }
            }

            // Callbacks run in gathering order, volume by volume, with entries before exits within
            // each volume.
            foreach(var change in changes) {
                // A change with no callback still posts its events.
                change.Callback?.Execute(change.Entity);
                PostContentsModified(triggerVolumeOwner, change.Name, change.Entity, change.Entering);
            }

            // Remove volumes that were flagged for destruction
            foreach(var volumeToRemove in removeVolumes) {
                // A callback may already have removed the volume, in which case IndexOf gives -1
                // and it is skipped.
                var indexToRemove = component.ActiveTriggerVolumes.IndexOf(volumeToRemove);
                if(indexToRemove < 0) { continue; }

                // Uses the same path as explicit removal, so an owner losing its last volume here
                // also leaves the grid.
                RemoveVolumeFromComponent(triggerVolumeOwner, component, volumeToRemove, indexToRemove);
            }
        }

        [MethodImpl(AggressiveInlining)]
        void PostContentsModified(Entity<Sim> triggerVolumeOwner, string volumeName, Entity<Sim> triggerableEntity, bool entering) {
            // Each change is posted as both event types with the same owner, name, entity and
            // direction.
            mEntityProcess.Post(TriggerVolumeContentsModifiedEvent.GetEvent(triggerVolumeOwner, volumeName, triggerableEntity,
                entering ? TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Entering : TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Exiting));
            mEntityProcess.Post(TriggerVolumeContentsModified.GetEvent(triggerVolumeOwner, volumeName, triggerableEntity,
                entering ? TriggerVolumeContentsModified.TriggerVolumeChangeType.Entering : TriggerVolumeContentsModified.TriggerVolumeChangeType.Exiting));
        }

        [MethodImpl(AggressiveInlining)]
        void ProcessTriggerables(Entity<Sim> triggerableEntity) {
            // Query for volumes that might contain this entity
            var triggerablePosition = triggerableEntity.GetComponent<PositionComponent>().Position2;
            var entitiesInRegion = mTriggerVolumeScratchpad;
            // Reaches as far as the largest radius ever indexed, so it returns candidate owners;
            // the exact test is done per volume below.
            mSpatialGrid.Query(triggerablePosition, entitiesInRegion);
            // mTriggerVolumeScratchpad is shared across entities, so its contents are only
            // meaningful until the next Query call.
            for(var i = 0; i < entitiesInRegion.Count; ++i) {
                var volumeEntity = entitiesInRegion[i];

                // Ignore self
                if(triggerableEntity.Equals(volumeEntity)) { continue; }

                AddToTriggerVolumeIfMeetsRequirements(triggerableEntity, triggerablePosition, volumeEntity);
            }
        }

        [MethodImpl(AggressiveInlining)]
        void AddToTriggerVolumeIfMeetsRequirements(Entity<Sim> triggerableEntity, Vector2 triggerableEntityPosition, Entity<Sim> triggerVolumeEntity) {
            if(!triggerVolumeEntity.TryGetComponent(out TriggerVolumeComponent component)) { return; }
            if(!triggerVolumeEntity.TryGetComponent(out PositionComponent volumePositionComponent)) { return; }

            // Every volume of the owner is measured from the owner's one position, each against
            // its own radius.
            foreach(var volume in component.ActiveTriggerVolumes) {
                // Is distance within volume?
                var volumePosition = volumePositionComponent.Position2;
                // Squared distances avoid a square root. Example: an offset of (3, 4) gives 25.
                Real sqrDistance = (volumePosition - triggerableEntityPosition).SqrMagnitude;

                if(!TriggerVolumeProcessor.IsInRange(sqrDistance, volume)) { continue; }

                if(!MeetsHeightConstraints(volumePosition, triggerableEntityPosition, volume.HeightConstraint)) { continue; }

                if(!MeetsRequirement(triggerableEntity, volume)) { continue; }

                // Entity doesn't already exist in Volume, add new entry.
                if(!volume.CurrentFrameTriggeringEntities.Contains(triggerableEntity)) {
                    // The Contains check keeps each entity at most once in a volume's current
                    // contents.
                    volume.CurrentFrameTriggeringEntities.Add(triggerableEntity);
                }
            }
        }

        [MethodImpl(AggressiveInlining)]
        static bool IsInRange(Real sqrDistance, TriggerVolume volume) =>
            sqrDistance <= volume.RadiusSquared;

        /// <summary>
        /// Heights are compared by the terrain's height tiers under the two positions; a map
        /// without a height layer is flat, so every constraint holds.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        bool MeetsHeightConstraints(Vector2 triggerVolumePosition, Vector2 triggerableEntityPosition, HeightConstraint heightConstraint) {
            if(heightConstraint == HeightConstraint.AnyHeight || mHeightGridLayer == null || mGridRect == null) { return true; }

            // Both positions are sampled from the same height-tier layer, so only tiers are
            // compared, not exact heights.
            var volumeHeight = mGridRect.SnapToGridSampled(triggerVolumePosition, mHeightGridLayer.HeightTier);
            var triggerableHeight = mGridRect.SnapToGridSampled(triggerableEntityPosition, mHeightGridLayer.HeightTier);

            switch(heightConstraint) {
                case HeightConstraint.SameHeight: return triggerableHeight == volumeHeight;
                case HeightConstraint.SameOrHigher: return triggerableHeight >= volumeHeight;
                case HeightConstraint.SameOrLower: return triggerableHeight <= volumeHeight;
                // A constraint value not listed here places no limit.
                default: return true;
            }
        }

        /// <summary>
        /// Entities off the map never count; the volume's filter, when it has one, decides for
        /// the others.
        /// </summary>
        [MethodImpl(AggressiveInlining)]
        bool MeetsRequirement(Entity<Sim> triggerableEntity, TriggerVolume volume) {
            Vector2 triggerablePosition = triggerableEntity.GetComponent<PositionComponent>().Position2;

            // An absent or invalid grid rect disables the bounds check, leaving only the filter.
            if(mGridRect != null && mGridRect.IsValid && !mGridRect.Contains(triggerablePosition)) {
                return false;
            }

            // Without a filter, every on-map entity inside the radius and height limits is
            // accepted.
            return volume.Filter == null || volume.Filter.Execute(triggerableEntity);
        }

        [MethodImpl(AggressiveInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service) {
            // Must happen before OnInitialize for the grid's cell size; the height and bounds
            // checks read these fields on every pass.
            mGridRect = service.GridRect;
            mHeightGridLayer = service.GetLayer<HeightGridLayer>();
        }

        [MethodImpl(AggressiveInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service) {
            // After unbinding, the height and bounds checks pass everything until the next Bind.
            mGridRect = default;
            mHeightGridLayer = null;
        }

        [MethodImpl(AggressiveInlining)]
        static TriggerVolumeProcessor() {
            kTriggerVolumes = "TriggerVolumes";
            kTriggerVolumePositionsName = "kTriggerVolumePositionsName";
            kTriggerVolumeContainedEntitiesName = "kTriggerVolumeContainedEntitiesName";
        }
    }
}
