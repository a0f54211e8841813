using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.MathTypes;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.SimData;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Carbon.Simulation {
    public sealed class TriggerVolumeProcessor : SimProcessorBase, IUse<RTSGameMap> {
        static readonly Name kTriggerVolumes;
        static readonly Name kTriggerVolumePositionsName;
        static readonly Name kTriggerVolumeContainedEntitiesName;

        const int kTriggerVolumeEstimate = 50;
        const int kTriggerVolumePoolSize = 200;
        const int kTriggerVolumeModificationsEstimate = 10;

        TriggerVolumeSpatialGrid mSpatialGrid;
        SimRequirementValidator mRequirementValidator;
        EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        GridRect mGridRect;
        HeightGridLayer mHeightGridLayer;
        readonly Collection<Entity<Sim>> mTriggerVolumeScratchpad;
        readonly List<KeyValuePair<Entity<Sim>, TriggerVolume>> mVolumesToAdd;
        readonly List<KeyValuePair<Entity<Sim>, string>> mVolumesToRemove;
        readonly StackPool<TriggerVolume> mTriggerVolumePool;
        readonly Action<Entity<Sim>, IConsistencyRecord> mUpdateTriggerVolumeHashRectDelegate;
        readonly Action<Entity<Sim>> mSwapTriggerVolumeBuffersDelegate;
        readonly Action<Entity<Sim>> mProcessTriggerablesDelegate;
        readonly Action<Entity<Sim>, IConsistencyRecord> mProcessTriggerVolumeActionsDelegate;

        [MethodImpl(AggressiveInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            mEntityProcess = entityProcess;
            mHeightGridLayer = GetCachedService<RTSGameMap>().Terrain.Layer<HeightGridLayer>();
            mGridRect = mHeightGridLayer.WithinWorldRect;
            mSpatialGrid = TriggerVolumeSpatialGrid.Create(mGridRect);
            mRequirementValidator = new SimRequirementValidator(entityProcess.Manager, mHeightGridLayer);

            // Init singleton components
            TriggerVolumeComponent.InitializeComponentID(entityProcess.Manager);

            // Register events
            var unitManager = entityProcess.Manager;
            unitManager.RegisterEvent<AddTriggerVolumeEvent>(OnAddTriggerVolume);
            unitManager.RegisterEvent<RemoveTriggerVolumeEvent>(OnRemoveTriggerVolume);
            unitManager.RegisterEvent<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            unitManager.RegisterEvent<EntityGridPositionModifiedEvent<Sim>>(MovementProcessor.EntityGridPositionModifiedEvent);
        }

        [MethodImpl(AggressiveInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess) {
            TriggerVolumeComponent.ShutdownComponentID();

            var unitManager = entityProcess.Manager;
            unitManager.RemoveEventHandler<AddTriggerVolumeEvent>(OnAddTriggerVolume);
            unitManager.RemoveEventHandler<RemoveTriggerVolumeEvent>(OnRemoveTriggerVolume);
            unitManager.RemoveEventHandler<EntityLifetimeStageEvent<Sim>>(OnEntityLifetimeStageEvent);
            unitManager.RemoveEventHandler<EntityGridPositionModifiedEvent<Sim>>(MovementProcessor.EntityGridPositionModifiedEvent);

            mEntityProcess = null;
            mHeightGridLayer = null;
            mGridRect = default;
            mSpatialGrid = null;
            mRequirementValidator = null;
        }

        [MethodImpl(AggressiveInlining)]
        public void OnAddTriggerVolume(AddTriggerVolumeEvent ev) => mVolumesToAdd.Add(new KeyValuePair<Entity<Sim>, TriggerVolume>(ev.Requestor, ev.Volume));

        [MethodImpl(AggressiveInlining)]
        public void OnRemoveTriggerVolume(RemoveTriggerVolumeEvent ev) => mVolumesToRemove.Add(new KeyValuePair<Entity<Sim>, string>(ev.Requestor, ev.Name));

        [MethodImpl(AggressiveInlining)]
        public void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Sim> ev) {
            if(ev.Manager != mEntityProcess.Manager || ev.NewStage != EntityLifetimeStage.PreDespawning) { return; }

            var entityToRemove = ev.Entity;
            var component = entityToRemove.GetComponent<TriggerVolumeComponent>();
            if(!component.IsValid()) { return; }

            var volumes = component.CurrentVolumes;
            for(var index = volumes.Count - 1; index >= 0; --index) {
                this.RemoveVolumeFromComponent(entityToRemove, component, volumes[index], index);
            }
        }

        [MethodImpl(AggressiveInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord) {
            // Apply queued volume additions and removals.
            for(var i = 0; i < mVolumesToAdd.Count; ++i) {
                AddVolumeToComponent(mVolumesToAdd[i].Key, mVolumesToAdd[i].Value);
            }
            mVolumesToAdd.Clear();

            for(var i = 0; i < mVolumesToRemove.Count; ++i) {
                RemoveVolumeFromComponent(mVolumesToRemove[i].Key, mVolumesToRemove[i].Value);
            }
            mVolumesToRemove.Clear();

            // Update SpatialGrid.
            entityProcess.Process(mUpdateTriggerVolumeHashRectDelegate, consistencyRecord, TriggerVolumeComponent.ActivePredicate);

            // Swap the buffers of the trigger volumes.
            entityProcess.Process(mSwapTriggerVolumeBuffersDelegate, TriggerVolumeComponent.ActivePredicate);

            //Get > 0 entities inside each volume using the SpatialGrid.
            entityProcess.Process(mProcessTriggerablesDelegate, volume => !volume.IsAlert);

            //Trigger volumes with entities in their OnEnter,OnExit,OnInside collections
            entityProcess.Process(mProcessTriggerVolumeActionsDelegate, consistencyRecord, TriggerVolumeComponent.ActivePredicate);
        }

        [MethodImpl(AggressiveInlining)]
        void RemoveVolumeFromComponent(Entity<Sim> volumeOwner, string volumeName) {
            TriggerVolumeComponent component = volumeOwner.GetComponent<TriggerVolumeComponent>();
            if(!component.IsValid()) { return; }

            var volumes = component.CurrentVolumes;
            for(var volumeIndexToRemove = 0; volumeIndexToRemove < volumes.Count; ++volumeIndexToRemove) {
                var volumeToRemove = volumes[volumeIndexToRemove];
                if(!volumeToRemove.Name.Equals(volumeName)) { continue; }

                RemoveVolumeFromComponent(volumeOwner, component, volumeToRemove, volumeIndexToRemove);
                return;
            }
        }

        [MethodImpl(AggressiveInlining)]
        void RemoveVolumeFromComponent(Entity<Sim> volumeOwner, TriggerVolumeComponent component, TriggerVolume volumeToRemove, int indexToRemove) {
            var volumes = component.CurrentVolumes;

            // Remove trigger volume from SpatialGrid
            mSpatialGrid.RemoveTriggerVolumeEntity(volumeOwner, volumeToRemove.HashRect);

            // Remove from the Volumes component
            component.Modify_CurrentVolumes(volumeOwner, removeAt: indexToRemove);

#if CARBON_DEV
            if(component.CurrentVolumes.Count < 1 && component.Volumes.Count > 0) {
                Log.Warning($"{volumeOwner.Name} still has a TriggerVolume component, but all its trigger volumes were removed.");
            }
#endif
        }

        [MethodImpl(AggressiveInlining)]
        void AddVolumeToComponent(Entity<Sim> volumeOwner, TriggerVolume volume) {
            var component = GetOrAttachTriggerVolumesComponent(volumeOwner);

            // Add to SpatialGrid
            var updatedRect = mSpatialGrid.AddTriggerVolumeEntity(volumeOwner, volume.Radius);
            TerrainHelpers.AssertWithinWorld(updatedRect, mHeightGridLayer);
            volume.HashRect = updatedRect;

            // Add to the Volumes component
            component.Modify_CurrentVolumes(volumeOwner, volume);
        }

        [MethodImpl(AggressiveInlining)]
        TriggerVolumeComponent GetOrAttachTriggerVolumesComponent(Entity<Sim> entity) {
            TriggerVolumeComponent component = entity.ModifyComponent<TriggerVolumeComponent>(true);

            if(component.ModifiedVolumesCache == default) {
                component.ModifiedVolumesCache = new List<ComponentModification<TriggerVolume>>(kTriggerVolumeModificationsEstimate);
            }

            Assert.That(component != null);
            return component;
        }

        [MethodImpl(AggressiveInlining)]
        void UpdateTriggerVolumeHashRect(Entity<Sim> entity, IConsistencyRecord consistencyRecord) {
            var component = entity.GetComponent<TriggerVolumeComponent>();

            if(!component.IsValid()) { return; }

            var components = component.CurrentVolumes;
            for(var index = 0; index < components.Count; ++index) {
                var volume = components[index];
                var oldVolumeRect = volume.HashRect;

                var currentPosition = entity.GetPosition2d();
                var worldMatrix = MathConstruction.GetTransformMatrix(default, entity.TurnDirection(), currentPosition);
                volume.Transform(worldMatrix);
                volume.HashRect = mSpatialGrid.UpdateTriggerVolumeEntity(entity, oldVolumeRect, volume.Radius);
                components.Modify_Set(entity, index, volume);
            }
        }

        [MethodImpl(AggressiveInlining)]
        void SwapTriggerVolumeBuffers(Entity<Sim> entity) {
            // Swap buffers on trigger volume
            entity.GetComponent<TriggerVolumeComponent>().CurrentVolumes.SwapBuffers();
        }

        [MethodImpl(AggressiveInlining)]
        void ProcessTriggerVolumeActions(Entity<Sim> entity, IConsistencyRecord consistencyRecord) {
            var component = entity.GetComponent<TriggerVolumeComponent>();

            var triggerVolumeOwner = component.Owner;
            if(triggerVolumeOwner.IsInRecycler()) { return; }
            if(!triggerVolumeOwner.Exists(consistencyRecord)) { return; }

            var position = entity.GetMapPosition2d();
            var removeVolumeIndices = new List<int>();

            var volumes = component.CurrentVolumes;
            for(var index = 0; index < volumes.RefreshedCount; ++index) {
                var volumeElement = volumes[index];

                if(volumeElement == null) { continue; }

                //Client side only events - clear/reset
                volumeElement.OnEnter.Clear();
                volumeElement.OnExit.Clear();
                volumeElement.OnInside.Clear();

                bool rebuildHash = false;
                if(volumeElement.IsMoving) {
                    position = entity.GetPosition2d();
                    Matrix2x3 worldMatrix = MathConstruction.GetTransformMatrix(default, entity.TurnDirection(), position);
                    volumeElement.Transform(worldMatrix);
                    rebuildHash = true;
                }
                else if(!volumeElement.IsActive) {
                    continue;
                }

                // Unit Entities.
                if(volumeElement.OnEnter.RefreshedEntities != null) {
                    var refreshes = volumeElement.OnEnter.RefreshedEntities;
                    bool dirty = false;
                    for(int i = 0; i < refreshes.Count; ++i) {
                        var triggerableEntity = refreshes[i];
                        if(!triggerableEntity.Exists(consistencyRecord)) {
                            dirty = true;
                            volumeElement.OnEnter.Remove(triggerableEntity);
                            continue;
                        }

                        if(volumeElement.OnExit.Contains(triggerableEntity)) {
                            dirty = true;
                            volumeElement.OnEnter.Remove(triggerableEntity);
                            continue;
                        }

                        if(volumeElement.OnInside.Contains(triggerableEntity)) {
                            dirty = true;
                            volumeElement.OnInside.Add(triggerableEntity);
                            volumeElement.OnEnter.Remove(triggerableEntity);
                        }
                    }

                    refreshes = volumeElement.OnInside.RefreshedEntities;
                    for(int i = 0; i < refreshes.Count; ++i) {
                        var triggerableEntity = refreshes[i];
                        if(!triggerableEntity.Exists(consistencyRecord)) {
                            dirty = true;
                            volumeElement.OnInside.Remove(triggerableEntity);
                            continue;
                        }
                        if(!MeetsRequirement(triggerableEntity, volumeElement)) {
                            dirty = true;
                            volumeElement.OnInside.Remove(triggerableEntity);
                            volumeElement.OnExit.Add(triggerableEntity);
                        }
                    }

                    refreshes = volumeElement.OnExit.RefreshedEntities;
                    for(int i = 0; i < refreshes.Count; ++i) {
                        var triggerableEntity = refreshes[i];
                        if(!triggerableEntity.Exists(consistencyRecord)) {
                            dirty = true;
                            volumeElement.OnExit.Remove(triggerableEntity);
                        }
                    }

                    if(dirty) {
                        volumeElement.OnEnter.StageRefresh();
                        volumeElement.OnInside.StageRefresh();
                        volumeElement.OnExit.StageRefresh();
                    }
                }

                if(volumeElement.OnEnter.RefreshedEntities != null && volumeElement.OnEnter.RefreshedEntities.Count > 0) {
                    if(volumeElement.Animation != null) {
                        volumeElement.Animation.SetFloat("Flag_OnEnter", 1f);
                    }
                }

                if(volumeElement.OnInside.RefreshedEntities != null && volumeElement.OnInside.RefreshedEntities.Count > 0) {
                    if(volumeElement.Animation != null) {
                        volumeElement.Animation.SetFloat("Flag_OnStay", 1f);
                    }
                }

                if(volumeElement.OnExit.RefreshedEntities != null && volumeElement.OnExit.RefreshedEntities.Count > 0) {
                    if(volumeElement.Animation != null) {
                        volumeElement.Animation.SetFloat("Flag_OnExit", 1f);
                    }
                }

                //Handle removal designated by ability.
                if(volumeElement.ShouldRemove) {
                    removeVolumeIndices.Add(index);
                    continue;
                }

                //Update Hash if it needs to be hashed for faster collision checking.
                if(rebuildHash) {
                    var oldVolumeRect = volumeElement.HashRect;
                    volumeElement.HashRect = mSpatialGrid.UpdateTriggerVolumeEntity(entity, oldVolumeRect, volumeElement.Radius);
                }

                component.CurrentVolumes.Modify_Set(triggerVolumeOwner, index, volumeElement);
            }

            // Remove volumes that were flagged for destruction
            int removeVolumeCount = removeVolumeIndices.Count;
            for(int i = removeVolumeCount - 1; i >= 0; --i) {
                var indexToRemove = removeVolumeIndices[i];

                var volumeToRemove = component.CurrentVolumes[indexToRemove];
                RemoveVolumeFromComponent(triggerVolumeOwner, component, volumeToRemove, indexToRemove);
            }
        }

        [MethodImpl(AggressiveInlining)]
        void ProcessTriggerables(Entity<Sim> triggerableEntity) {
            if(!triggerableEntity.BelongsToGroup(ownSet: false, EntityGroup.Movable)) { return; }

            // Query for volumes that might contain this entity
            var triggerablePosition = triggerableEntity.GetPosition2d();
            var rectHash = triggerableEntity.GetComponent<MovementComponent>().HashRect;
            var entitiesInRegion = mTriggerVolumeScratchpad;
            mSpatialGrid.Query(rectHash, entitiesInRegion);
            for(var i = 0; i < entitiesInRegion.Count; ++i) {
                var volumeEntity = entitiesInRegion[i];

                // Ignore self
                if(triggerableEntity.Equals(volumeEntity)) { continue; }

                AddToTriggerVolumeIfMeetsRequirements(triggerableEntity, triggerablePosition, volumeEntity);
            }
        }

        [MethodImpl(AggressiveInlining)]
        void AddToTriggerVolumeIfMeetsRequirements(Entity<Sim> triggerableEntity, Vector2 triggerableEntityPosition, Entity<Sim> triggerVolumeEntity) {
            TriggerVolumeComponent component = triggerVolumeEntity.GetComponent<TriggerVolumeComponent>();
            foreach(var volume in component.CurrentVolumes.Buffers) {
                if(!volume.IsActive) { continue; }

                // Is distance within volume?
                var radius = volume.Radius;
                var volumePosition = triggerVolumeEntity.GetPosition2d();
                Real sqrDistance = (volumePosition - triggerableEntityPosition).SqrMagnitude();

                if(!TriggerVolumeProcessor.IsInRange(sqrDistance, volume)) { continue; }

                if(!MeetsHeightConstraints(triggerVolumeEntity, triggerableEntityPosition, volume.HeightConstraint)) { continue; }

                var report = ReportPool.GetReport();
                mRequirementValidator.MeetsRequirements(report, volume.Requirements, volumePosition, triggerVolumeEntity, triggerableEntity);
                if(!report.Success) { continue; }

                // Entity doesn't already exist in Volume, add new entry.
                if(!volume.IsAlert) {
                    volume.IsAlert = true;
                    volume.OnEnter.Add(triggerableEntity);
                    triggerableEntity.GetComponent<TriggerVolumeTriggerableComponent>().Modify_Set(triggerableEntity, new TriggerVolumeTriggerable() { Entity = triggerVolumeEntity, IsAlert = true });
                    continue;
                }
            }
        }

        [MethodImpl(AggressiveInlining)]
        static bool IsInRange(Real sqrDistance, TriggerVolume volume) =>
            volume.Type == TriggerVolumeType.Unit ?
            sqrDistance <= volume.Radius * volume.Radius :
            sqrDistance <= (volume.Radius - Real.One / 2) * (volume.Radius - Real.One / 2);

        [MethodImpl(AggressiveInlining)]
        bool MeetsHeightConstraints(Entity<Sim> triggerVolumeEntity, Vector2 triggerableEntityPosition, HeightConstraint heightConstraint) {
            var volumeHeight = mHeightGridLayer.GetValue(triggerVolumeEntity.GetPosition2d());
            var triggerableHeight = mHeightGridLayer.GetValue(triggerableEntityPosition);

            if(!(triggerableHeight - volumeHeight >= heightConstraint.Relation)) { return false; }

            // Apply a default height additive if the volume doesn't already have one
            if(heightConstraint.Additive == Real.Zero) {
                heightConstraint.Additive = new Real(200);
            }

            if(!(triggerableHeight < volumeHeight + (heightConstraint.Relation * heightConstraint.Additive))) { return false; }

            return true;
        }

        [MethodImpl(AggressiveInlining)]
        bool MeetsRequirement(Entity<Sim> triggerableEntity, TriggerVolume volume) {
            Vector2 triggerablePosition = triggerableEntity.GetPosition2d();

            int xTile = (int)triggerablePosition.x;
            int yTile = (int)triggerablePosition.y;
            if(xTile < mGridRect.XPosition.RawLong || xTile > mGridRect.XLimit.RawLong ||
               yTile < mGridRect.YPosition.RawLong || yTile > mGridRect.YLimit.RawLong) {
                return false;
            }

            Report report = ReportPool.GetReport();
            Vector2 volumePosition = volume.WorldPosition;
            mRequirementValidator.MeetsRequirements(report, volume.Requirements, volumePosition, volume.Owner, triggerableEntity);
            return report.Success;
        }

        [MethodImpl(AggressiveInlining)]
        void IUse<RTSGameMap>.Bind(RTSGameMap service) { }

        [MethodImpl(AggressiveInlining)]
        void IUse<RTSGameMap>.Unbind(RTSGameMap service) { }

        [MethodImpl(AggressiveInlining)]
        static TriggerVolumeProcessor() {
            kTriggerVolumes = "TriggerVolumes";
            kTriggerVolumePositionsName = "kTriggerVolumePositionsName";
            kTriggerVolumeContainedEntitiesName = "kTriggerVolumeContainedEntitiesName";
        }
    }
}
