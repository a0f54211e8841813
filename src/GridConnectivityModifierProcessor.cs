/*
 * Event handlers queue work and each pass drains it. A ModifyMapEvent adds its entity to the
 * pending list, while a Shutdown lifetime stage or a despawn trigger turns an applied modifier's
 * payloads into a pending removal. Each footprint cell keeps a count of the applied modifiers
 * blocking it, so overlapping footprints stack and only the last one to leave restores the
 * pathfinding cell. Every application or reversal also updates the unbuildable layer and posts a
 * SyncAnchorGridLayerEvent for the footprint.
 */
namespace Carbon.Simulation
{
   using System.Runtime.CompilerServices;
   using Carbon.Core;
   using Carbon.Core.Collections;
   using Carbon.Core.Entities;
   using Carbon.Core.Events;
   using Carbon.Core.Grid;
   using Carbon.Core.Services;
   using Carbon.Core.Map;
   using Carbon.Core.Numerics.Q64;
   using Carbon.Core.Pathfinding;
   using Carbon.Simulation.Data;
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// Applies the grid connectivity modifiers of placed entities to the map: the cells under a
   /// modifier's footprint are blocked for the movers of its layer while the entity stands, and
   /// get back the state they had before once it is removed. Modifiers asked for during a frame
   /// are applied at the start of the next pass, removals after them.
   /// </summary>
   public partial class GridConnectivityModifierProcessor : SimProcessorBase, IUse<RTSGameMap>, IUse<GameAttributes>, IUse<DebugDraw>
   {
      /// <summary>
      /// The same walk over the footprint cells serves both directions; only the count change and
      /// the unbuildable action differ.
      /// </summary>
      private enum OccupancyModificationMode
      {
         Direct,
         Reverse
      }
      
      /// <summary>
      /// Each label names both the profiler scope of its pass and the consistency record element
      /// that stores how many entries the pass handled.
      /// </summary>
      private static readonly Name
         sModificationsLabel = new Name(nameof(GridConnectivityModifierProcessor) + "." + nameof(GridConnectivityModifier) + ".Mods"),
         sUnmodificationsLabel = new Name(nameof(GridConnectivityModifierProcessor) + "." + nameof(GridConnectivityModifier) + ".Unmods");

      /// <summary>
      /// Set from the entity process in OnInitialize and cleared in OnShutdown. The grid-layer sync
      /// event is posted only while it is set.
      /// </summary>
      private IEventSystem mEventPoster;

      /// <summary>
      /// Null until a map is bound. While it is null, DoModifyMap returns early, so pending
      /// modifiers are dropped without being applied.
      /// </summary>
      private GridRect mGridRect;
      private RTSGameMap mGameMap;
      /// <summary>
      /// How many applied modifiers block each cell, and whether the cell was blocked before the
      /// first of them, so that the last one to go restores it.
      /// </summary>
      private readonly Grid2SparseProperty<int> mBlockingModifierCounts = new Grid2SparseProperty<int>(0);
      /// <summary>
      /// Written only when a cell's count goes from zero to one. It is read and reset to false when
      /// the count goes from one back to zero.
      /// </summary>
      private readonly Grid2SparseProperty<bool> mPathfindingRevertStates = new Grid2SparseProperty<bool>(false);
      /// <summary>
      /// Reused by every footprint walk; GetCells clears it first, so its contents hold only until
      /// the next walk.
      /// </summary>
      private readonly Collection<GridCellID> mCellScratchPad = new Collection<GridCellID>();
      /// <summary>
      /// Entries are not de-duplicated. A second entry for the same entity is skipped in ModifyMap
      /// because the first one sets IsApplied.
      /// </summary>
      private readonly Collection<Entity<Sim>> mPendingModifierEntities = new Collection<Entity<Sim>>();
      /// <summary>
      /// Pairs each entity with the payloads read when it was removed, so the reversal never looks
      /// the component up again.
      /// </summary>
      private readonly Collection<KeyValuePair<Entity<Sim>, GridModifierPayloads>> mPendingUnmodifies =
         new Collection<KeyValuePair<Entity<Sim>, GridModifierPayloads>>();

      private DebugDraw mDebugDraw;

      /// <summary>
      /// The map's layer of unbuildable cells, where a modifier's footprint cells are unbuildable
      /// on its construction layer while the entity stands; the construction check reads it.
      /// </summary>
      private UnbuildableGridLayer<Sim> mUnbuildableLayer;

      /// <summary>
      /// Both pending lists are emptied by the end of every pass.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
      {
         this.ModifyMap(consistencyRecord);
         
         this.UnmodifyPathFinding(consistencyRecord);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         base.OnInitialize(entityProcess);

         GridConnectivityModifier.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

         this.mEventPoster = entityProcess;
         entityProcess.AddHandler<ModifyMapEvent>(this.ModifyMapEventHandler);

         entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>(this.EntityLifetimeStageEventHandler);
         entityProcess.AddHandler<TriggerEntityDespawnEvent>(this.TriggerEntityDespawnEventHandler);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         base.OnShutdown(entityProcess);
         
         entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>(this.EntityLifetimeStageEventHandler);
         entityProcess.RemoveHandler<TriggerEntityDespawnEvent>(this.TriggerEntityDespawnEventHandler);
         
         entityProcess.RemoveHandler<ModifyMapEvent>(this.ModifyMapEventHandler);

         this.mPendingModifierEntities.Clear();
         this.mPendingUnmodifies.Clear();
         this.mEventPoster = null;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ModifyMap(IConsistencyRecord consistencyRecord)
      {
         var entities = this.mPendingModifierEntities;

         using (this.mDebugDraw.Profile(sModificationsLabel))
            for (int i = 0, count = entities.Count; i < count; ++i)
            {
               var modifierEntity = entities[i];

               // This skips entities that lost the component and duplicate entries whose modifier
               // was already applied earlier in this loop.
               if (!modifierEntity.TryGetComponent(out GridConnectivityModifier modifier) || modifier.IsApplied)
                  continue;

               this.DoModifyMap(modifierEntity, modifier);
            }

         // The count includes skipped and unapplied entries, not just the modifiers that took
         // effect.
         consistencyRecord?.AddElement(sModificationsLabel, entities.Count);
         // A modifier that was not applied here, for example because its entity had no position,
         // is not retried unless another ModifyMapEvent queues it.
         this.mPendingModifierEntities.Clear();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void UnmodifyPathFinding(IConsistencyRecord consistencyRecord)
      {
         var pendingUnmodifies = this.mPendingUnmodifies;

         using (this.mDebugDraw.Profile(sUnmodificationsLabel))
            for (int i = 0, count = pendingUnmodifies.Count; i < count; ++i)
            {
               var payload = pendingUnmodifies[i];
               // The reversal uses the anchor and layer the modifier had when it was applied.
               this.DoUnmodifyMap(payload.Key, payload.Value);
            }
         
         consistencyRecord?.AddElement(sUnmodificationsLabel, pendingUnmodifies.Count);
         this.mPendingUnmodifies.Clear();
      }

      /// <summary>
      /// The footprint is laid with its centre on the entity's position; an entity without a
      /// position, or whose footprint has no cells, changes nothing.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void DoModifyMap(
         Entity<Sim> modifierEntity,
         GridConnectivityModifier modifier)
      {
         // Returning here leaves IsApplied false, so a later removal queues nothing for this
         // entity.
         if (this.mGridRect == null || !modifierEntity.TryGetComponent(out PositionComponent position))
            return;

         var attributes = modifier.Attributes;
         // The footprint is placed from the entity's current position, replacing the anchor given
         // when the modifier was reserved.
         var anchor = GetAnchorCell(this.mGridRect, position.Position2, attributes.Foundation);
         if (anchor == GridCellID.None)
            return;

         // The layer is carried over from the existing payload, which is Ground when the modifier
         // comes from the initializer.
         modifier.Connectivity = new GridConnectivityModifierPayload(attributes, anchor, modifier.Connectivity.Layer);
         // Without sight attributes, Sight keeps whatever it already held.
         if (modifier.SightAttributes != null)
            modifier.Sight = new GridSightModifierPayload(modifier.SightAttributes, anchor);

         // IsApplied is set only after the cells are changed. RemoveModifier relies on this flag
         // to decide whether a reversal is owed.
         this.ModifyOccupancyAndPostGridChanges(modifierEntity, modifier.Connectivity, OccupancyModificationMode.Direct);
         modifier.IsApplied = true;
      }

      /// <summary>
      /// The minimum corner of a footprint of the foundation's size centred on the position.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private static GridCellID GetAnchorCell(GridRect gridRect, Vector2 position, Grid2 foundation)
      {
         // A position outside the grid gives None, which stops the modifier from being applied at
         // all.
         var centreCell = gridRect.GetCellID(position);
         if (centreCell == GridCellID.None)
            return GridCellID.None;

         // Integer division: a foundation of 3 gives offset 1, so centre (10,10) gives anchor
         // (9,9). A foundation of 4 also gives offset 1.
         int offset = (foundation.Dimensions - 1) / 2;
         return new GridCellID(centreCell.X - offset, centreCell.Y - offset);
      }

      /// <summary>
      /// Direct blocks every footprint cell on the map; Reverse takes the modifier off them again.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ModifyOccupancyAndPostGridChanges(
         Entity<Sim> modifierEntity,
         GridConnectivityModifierPayload modifier,
         OccupancyModificationMode mode)
      {
         // Null when no map is bound or the layer is neither Ground nor Air. In that case counts
         // and the unbuildable layer still change, but no pathfinding cell does.
         var modificationMap = this.GetPathfindingLayer(modifier.Layer);
         var cellIDList = this.mCellScratchPad;
         this.GetCells(modifier, cellIDList);

         for (int i = 0, count = cellIDList.Count; i < count; ++i)
         {
            var cell = cellIDList[i];
            // The count is read before it changes, so 0 here means this is the first blocker and 1
            // in Reverse means the last.
            int blockingModifiers = this.mBlockingModifierCounts.GetValue(cell);
            this.mUnbuildableLayer?.ModifyCell(modifier.Layer, cell, mode == OccupancyModificationMode.Direct ? GridLayerAction.Add : GridLayerAction.Remove);

            if (mode == OccupancyModificationMode.Direct)
            {
               // Example: a terrain-blocked cell records true when its count goes 0 to 1. A second
               // modifier takes it to 2 with no write. Removals take it to 1, then to 0, and only
               // the last one restores true.
               if (blockingModifiers == 0 && modificationMap != null)
               {
                  this.mPathfindingRevertStates.SetValue(cell, modificationMap.IsBlocked(cell));
                  modificationMap.SetBlocked(cell, true);
               }
               this.mBlockingModifierCounts.SetValue(cell, blockingModifiers + 1);
            }
            else if (blockingModifiers > 0)
            {
               this.mBlockingModifierCounts.SetValue(cell, blockingModifiers - 1);
               if (blockingModifiers == 1 && modificationMap != null)
               {
                  modificationMap.SetBlocked(cell, this.mPathfindingRevertStates.GetValue(cell));
                  this.mPathfindingRevertStates.SetValue(cell, false);
               }
            }
         }

         // The event carries the payload's anchor and foundation, not the filtered cell list, so
         // it may include off-map cells.
         this.mEventPoster?.Post(SyncAnchorGridLayerEvent.GetEvent(
            modifierEntity,
            modifier.Anchor,
            modifier.Foundation,
            mode == OccupancyModificationMode.Direct ? GridLayerAction.Add : GridLayerAction.Remove));
      }

      /// <summary>
      /// The footprint cells that lie on the map.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void GetCells(GridConnectivityModifierPayload modifier, Collection<GridCellID> cells)
      {
         cells.Clear();
         // Both bounds are inclusive.
         var occupied = modifier.GetOccupiedRegionSubgrid();
         for (int y = occupied.Min.Y; y <= occupied.Max.Y; ++y)
         {
            for (int x = occupied.Min.X; x <= occupied.Max.X; ++x)
            {
               var cell = new GridCellID(x, y);
               // Off-map cells are dropped, so no count or revert state is ever kept for them.
               if (this.mGridRect.IsValidCell(cell))
                  cells.Add(cell);
            }
         }
      }

      /// <summary>
      /// Ground modifiers block walkers, air modifiers fliers; a map without pathability has
      /// nothing to block.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private PathfindingGridLayer GetPathfindingLayer(ConstructionLayer layer)
      {
         if (this.mGameMap == null)
            return null;

         switch (layer)
         {
            case ConstructionLayer.Ground:
               return this.mGameMap.GroundPathfindingGridLayer;
            case ConstructionLayer.Air:
               return this.mGameMap.AirPathfindingGridLayer;
            default:
               return null;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void DoUnmodifyMap(
         Entity<Sim> modifierEntity,
         GridModifierPayloads payloads)
      {
         // Only the connectivity payload is reversed; the footprint is recomputed from its stored
         // anchor.
         this.ModifyOccupancyAndPostGridChanges(modifierEntity, payloads.Connectivity, OccupancyModificationMode.Reverse);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ModifyMapEventHandler(ModifyMapEvent ev)
      {
         this.mPendingModifierEntities.Add(ev.ModifierEntity);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EntityLifetimeStageEventHandler(
         EntityLifetimeStageEvent<Sim> ev)
      {
         // Only the Shutdown stage removes a modifier; other stage changes are ignored.
         if (ev.NewStage != EntityLifetimeStage.Shutdown)
            return;

         this.RemoveModifier(ev.UpdatedEntity);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void TriggerEntityDespawnEventHandler(TriggerEntityDespawnEvent ev)
      {
         this.RemoveModifier(ev.EntityToDespawn);
      }

      /// <summary>
      /// A modifier that was applied is taken off the map in the next pass; one still waiting is
      /// never applied.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void RemoveModifier(Entity<Sim> entity)
      {
         // An entity removed before its pass is taken out of the pending list, so it is never
         // applied.
         this.mPendingModifierEntities.Remove(entity);

         if (!entity.TryGetComponent(out GridConnectivityModifier modifier) || !modifier.IsApplied)
            return;

         // Clearing the flag at once means a second removal event for the same entity, such as a
         // despawn followed by shutdown, finds nothing to queue.
         modifier.IsApplied = false;
         this.mPendingUnmodifies.Add(
            new KeyValuePair<Entity<Sim>, GridModifierPayloads>(
               entity,
               new GridModifierPayloads
               (
                  modifier.Connectivity,
                  modifier.Sight
               )));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<DebugDraw>.Bind(DebugDraw service) =>
         this.mDebugDraw = service;

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<DebugDraw>.Unbind(DebugDraw service) =>
         this.mDebugDraw = null;

      /// <summary>
      /// The GameAttributes binding stores nothing.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<GameAttributes>.Bind(GameAttributes service) {}
      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<GameAttributes>.Unbind(GameAttributes service) {}

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<RTSGameMap>.Bind(RTSGameMap service)
      {
         this.mGameMap = service;
         // The grid rectangle is cached alongside the map. A non-null rectangle is what lets
         // DoModifyMap proceed.
         this.mGridRect = service.GridRect;

         // The map gets its layer of unbuildable cells once, all buildable.
         this.mUnbuildableLayer = service.GetLayer<UnbuildableGridLayer<Sim>>();
         // A layer already set on the map is reused, so counts kept by other users of it are
         // shared.
         if (this.mUnbuildableLayer == null)
         {
            this.mUnbuildableLayer = new UnbuildableGridLayer<Sim>();
            this.mUnbuildableLayer.Initialize(service.GridRect);
            service.SetLayer(this.mUnbuildableLayer);
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<RTSGameMap>.Unbind(RTSGameMap service)
      {
         // After unbinding, DoModifyMap returns early and GetPathfindingLayer returns null.
         this.mGameMap = null;
         this.mGridRect = null;
         this.mUnbuildableLayer = null;
      }
   }
}
