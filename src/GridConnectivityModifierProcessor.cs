namespace Carbon.Simulation
{
   using System.Runtime.CompilerServices;
   using Carbon.Core;
   using Carbon.Core.Collections;
   using Carbon.Core.Entities;
   using Carbon.Core.Events;
   using Carbon.Core.Grid;
   using Carbon.Core.Services;
   using Carbon.Core.Threading;
   using Carbon.Core.Map;
   using Carbon.Core.Numerics.Q64;
   using Carbon.Core.Pathfinding;
   using Carbon.Simulation.Data;
   using System;
   using System.Collections.Generic;

   public partial class GridConnectivityModifierProcessor : SimProcessorBase, IUse<RTSGameMap>, IUse<GameAttributes>, IUse<DebugDraw>
   {
      private enum ConvexHullRefreshTiming
      {
         AfterModification,
         BeforeModification,
      }

      private enum OccupancyModificationMode
      {
         Direct,
         Reverse
      }
      
      private static readonly Name
         sModificationsLabel = new Name(nameof(GridConnectivityModifierProcessor) + "." + nameof(GridConnectivityModifier) + ".Mods"),
         sUnmodificationsLabel = new Name(nameof(GridConnectivityModifierProcessor) + "." + nameof(GridConnectivityModifier) + ".Unmods"),
         sGapsLabel = new Name(nameof(GridConnectivityModifierProcessor) + "." + nameof(GridConnectivityModifier) + ".Gaps");

      private IEventSystem mEventPoster;

      private GridRect mGridRect;
      private EntityOccupancyGridLayer<Sim> mEntityOccupancyGridLayer;
      private UnbuildableGridLayer<Sim> mUnbuildableGridLayer;
      private SightGridLayer mSightGridLayer;
      private Grid2SparseProperty<GridCellTriangle> mPathfindingRevertStates;
      private readonly System.Collections.Generic.Dictionary<int, Grid2SparseProperty<int>> mUnbuildableRevertStates =
         new System.Collections.Generic.Dictionary<int, Grid2SparseProperty<int>>();
      private readonly Grid2SparseProperty<GridCellTriangle> mPathModifierScratchPad;
      private readonly Grid2SparseProperty<int> mUnbuildableModifierScratchPad;
      private PathfindingMapData mPathfindingMapData;
      private Real mMaxDetectedGapRadius;
      private readonly GridVGChangeData mGridChangeData = new GridVGChangeData();
      private readonly Collection<GridCellID> mCellScratchPad = new Collection<GridCellID>();
      private readonly Collection<GridCellID> mCellTransitionList = new Collection<GridCellID>();
      private readonly Collection<Entity<Sim>> mPendingModifierEntities = new Collection<Entity<Sim>>();
      private readonly Collection<GridModifierPayloads> mPendingUnmodifies =
         new Collection<GridModifierPayloads>();

      private readonly BBIHashSet<GridInteriorVertex> mInteriorVertexCondenser = new BBIHashSet<GridInteriorVertex>();

      private PathfindingGridLayer mPathfindingLayer => this.GameSim.Simulation.GridService.PathfindingLayer;
      private GridGeneratedObstacleConvexHulls mObstacleConvexHulls => this.mPathfindingLayer.ObstacleConvexHulls;
      private VisibilityGraph mVisibilityGraph => this.mPathfindingLayer.VisibilityGraph;
      private VGGapLayer mGaps => this.mPathfindingLayer.Gaps;
      private CornerDistanceLayer mCornerDistanceLayer => this.mPathfindingLayer.CornerDistanceLayer;

      private DebugDraw mDebugDraw;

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

         this.CreatesProcessGroup<ConvexHullRefreshLocal>();

         this.mEventPoster = this.Simulation.EventSimulationSystem;
         this.Simulation.MapService.ConnectivityModificationRevert.Events.StructuralSplit
            .AddHandler(this.ModifyMapEventHandler);

         this.Simulation.EntityService.LifetimeStageAdded.AddHandler(this.EntityLifetimeStageEventHandler);
         this.Simulation.EntityService.LifetimeStageRemoved.AddHandler(this.EntityLifetimeStageEventHandler);

         var gridService = this.GameSim.Simulation.GridService;
         this.mGridRect = gridService.GridRect;
         this.mEntityOccupancyGridLayer = gridService.EntityOccupancyLayer;
         this.mUnbuildableGridLayer = gridService.UnbuildableLayer;
         
         this.mPathfindingRevertStates = gridService.PathfindingRevertStates;
         this.mPathfindingRevertStates.DefaultValue = new GridCellTriangle();

         this.mPathfindingMapData = gridService.PathfindingMapData;
         this.mMaxDetectedGapRadius = this.mPathfindingMapData.MaxDetectedGapRadius;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
      {
         base.OnShutdown(entityProcess);
         
         this.Simulation.EntityService.LifetimeStageAdded.RemoveHandler(this.EntityLifetimeStageEventHandler);
         this.Simulation.EntityService.LifetimeStageRemoved.RemoveHandler(this.EntityLifetimeStageEventHandler);
         
         this.Simulation.MapService.ConnectivityModificationRevert.Events.StructuralSplit
            .RemoveHandler(this.ModifyMapEventHandler);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void UpdateGaps(IConsistencyRecord consistencyRecord)
      {
         using (consistencyRecord.PushConsistencyCheckActionScope("UpdateGaps"))
         using (this.mDebugDraw.Profile(sGapsLabel))
            this.UpdateGaps();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void UpdateGaps()
      {
         var gridVGChangesList = this.mGridChangeData.GetListFromState(GridVGChangeData.State.Empty);
         bool shouldRegenerateGaps = gridVGChangesList.Count > 0;
         
         var pendingUnmodifies = this.mPendingUnmodifies;

         for (int i = 0, count = pendingUnmodifies.Count; i < count; ++i)
         {
            var changeData = pendingUnmodifies[i].PathChanges;

            if (changeData.HasTakenCornerChanges() || changeData.HasChanges())
            {
               shouldRegenerateGaps = true;
               break;
            }
         }

         if (!shouldRegenerateGaps)
            return;

         var consistencyRecord = this.GameSim.Simulation.ConsistencyRecord;
         var cornerDistanceChanges = this.mGridChangeData;
         var resultNote = this.mVisibilityGraph.ApplyCornerDistanceChanges(cornerDistanceChanges);
         this.GameSim.Simulation.GridService.PathfindingLayer.VisibilityGraph.Commit(consistencyRecord);
         var resulocat = this.mCornerDistanceLayer.ApplyChanges(cornerDistanceChanges, VisibilityGraph.kProgressiveCornerSideCount);
         var result = (resultNote, resulocat);
         this.GameSim.Simulation.GridService.PathfindingLayer.CornerDistanceLayer.Commit(consistencyRecord);
         this.mGaps.ClusterChangedCorners(result.resulocat, consistencyRecord, this.GameSim.Scheduler);
      }
      
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ModifyMap(IConsistencyRecord consistencyRecord)
      {
         bool shouldRegenerateGaps = false; 
         var entities = this.mPendingModifierEntities;

         using (consistencyRecord.PushConsistencyCheckActionScope("ModifyMap"))
         using (this.mDebugDraw.Profile(sModificationsLabel))
            for (int i = 0, count = entities.Count; i < count; ++i)
            {
               var modifierEntity = entities[i];
               consistencyRecord.PushConsistencyCheckEntityContextElement(modifierEntity);

               var modifier = modifierEntity.GetComponentData<GridConnectivityModifier>();

               this.DoModifyMap(modifierEntity, modifier);
               shouldRegenerateGaps |=
                  modifier.Connectivity.PathChanges.HasTakenCornerChanges();

               consistencyRecord.PopConsistencyCheckEntityContextElement();
            }

         this.mPendingModifierEntities.Clear();

         if (shouldRegenerateGaps)
            this.UpdateGaps(consistencyRecord);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void UnmodifyPathFinding(IConsistencyRecord consistencyRecord)
      {
         bool shouldRegenerateGaps = false;
         var pendingUnmodifies = this.mPendingUnmodifies;

         using (consistencyRecord.PushConsistencyCheckActionScope("UnmodifyMap"))
         using (this.mDebugDraw.Profile(sUnmodificationsLabel))
            for (int i = 0, count = pendingUnmodifies.Count; i < count; ++i)
            {
               var payload = pendingUnmodifies[i];
               this.DoUnmodifyMap(payload);

               shouldRegenerateGaps |=
                  payload.PathChanges.HasTakenCornerChanges();
            }
         
         this.mPendingUnmodifies.Clear();

         if (shouldRegenerateGaps)
            this.UpdateGaps(consistencyRecord);
      }

#pragma warning disable IDE0060
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void DoModifyMap(
         Entity<Sim> modifierEntity,
         GridConnectivityModifier modifier)
      {
         Assert.IsFalse(this.mObstacleConvexHulls.IsRecordingChanges);

         var consistencyRecord = modifierEntity.Simulation.ConsistencyRecord;


         if (!modifier.Connectivity.MapModificationData.PathChanges.IsRecorded)
         {
            bool shouldShrink = modifier.Connectivity.MapModificationData.OccupancyModifier == ObstacleModifier.No;
            var modificationMode = modifier.Connectivity.MapModificationData.OccupancyModifier == ObstacleModifier.Yes ? OccupancyModificationMode.Direct : OccupancyModificationMode.Reverse;
            var meshChangeFlags =
               shouldShrink
               ? MeshChangeFlags
                    .OccluderShrinkResult
                 | MeshChangeFlags
                    .OccluderShrinkCastResult
               : MeshChangeFlags
                    .OccluderInflateResult
                 | MeshChangeFlags
                    .OccluderInflateCastResult;

            var transform =
               EntityTransform2.GetTransform(
                  modifierEntity);

            var connectivityDeclarationFlags =
               modifierEntity.GetConnectivityDeclarationFlags();

            if (connectivityDeclarationFlags.Test(
                   ConnectivityDeclarationFlags.HasInterior))
               meshChangeFlags |=
                  MeshChangeFlags.InteriorInflateResult;

            if (connectivityDeclarationFlags.Test(
                   ConnectivityDeclarationFlags.HasExterior))
               meshChangeFlags |=
                  MeshChangeFlags.ExteriorInflateResult;

            modifier.Connectivity.MapModificationData.PathChanges
               .MeshID = this.mPathfindingMapData.mGeneratorFactory.GetMatrix(transform.SimPosition,transform.SimRotation)  ;

            this.mPathfindingMapData.mGeneratorFactory.GenerateMesh(
               true, 
               consistencyRecord, 
               modifier.Connectivity.MapModificationData.PathChanges);
            
            this.GameSim.Simulation.GridService.PathfindingPathBlockOccupier.Modify(
               modifierEntity, modifier.Connectivity.MapModificationData, meshChangeFlags, consistencyRecord);

            this.ModifyOccupancyAndPostGridChanges(modifierEntity, modifier.Connectivity, modificationMode);
            

            return;
         }


         {
            var modificationMap = this.mEntityOccupancyGridLayer;
            var state = modifier.Connectivity.MapModificationData.OccupancyModifier == ObstacleModifier.Yes ? 1 : 0;

            if ((state & 1) != 0)
               modificationMap.FillWithOccupant(
                  modifier.Connectivity.MapModificationData);

            if ((state & 2) != 0)
               modificationMap.UnfillOccupant(
                  modifier.Connectivity.MapModificationData);
         }
         
         var changeData = modifier.Connectivity.PathChanges;
         
         var mapData = this.mPathfindingMapData;
         var gridObstacleMap = mapData.GridVGGraph;
         gridObstacleMap.Allocate(changeData);
         Optionals<ConvexObstacleMap.ConvexObstacleGenerator> generator = new Optionals<ConvexObstacleMap.ConvexObstacleGenerator>(modifierEntity);

         var gridUnbuildableMap = mapData.GridUnbuildableMap;
         gridUnbuildableMap.Allocate(modifier.Connectivity.MapModificationData.PathChanges,
            modifier.Connectivity.MapModificationData.Size);

         ushort unbuildableGenerationID = modifier.Connectivity.MapModificationData.PathChanges.ChangeID;


         foreach (var cell in modifier.Connectivity.GetCells(this.mGridRect))
         {
#if DEBUG_SIMULATION_BUILD
            if (!gridObstacleMap.IsInObstacleFootprint(cell))
               continue;
#endif
            if (!generator.HasValue || (cell != generator.Value.GetSimExitCell()))
            {
               GridEntityBlockOccupant.SetStateGameThread(
                  this.mEntityOccupancyGridLayer,
                  cell,
                   modifier.Connectivity.MapModificationData.Id,
                   modifier.Connectivity.MapModificationData.PathChanges.MeshID);
               changeData.AddChangedCell(cell);
            }

            ConvexObstacleMap.SetCellValues(
               gridObstacleMap,
               cell,
               new GridCellTriangle(),
               mPathModifierScratchPad,
               0,
               true,
               0);

            

            if (gridUnbuildableMap.IsUnbuildable(cell))
               gridUnbuildableMap.Set(
                  cell, 0, mUnbuildableModifierScratchPad, 0);

            gridUnbuildableMap.Set(cell, unbuildableGenerationID, ushort.MaxValue);
            
         }
         
         
         if (!this.GameSim.Simulation.GridService.PathfindingLayer.GeneratedObstacleConvexHulls.
            TryBeginInflatingObstacle(consistencyRecord, modifierEntity, out var condHull))
         {

            var changedHullsList =
               this.mObstacleConvexHulls.RecordedConvexHullChanges
               .AddAndReturnModificationList();

            changedHullsList.Regenerations.Add(condHull);
         }

         this.GameSim.Simulation.GridService.PathfindingPathBlockOccupier.Modify(
            modifierEntity, modifier.Connectivity.MapModificationData, MeshChangeFlags.InflateResult, consistencyRecord);

         ConvexHullGenerater.TryGenerateConvexHull(Optionals<ConvexHullGenerater>.kNull, consistencyRecord);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void CleanUnchangedCorners(GridVGChangeData changeData)
      {
         ref var added = ref changeData.ChangedCorners.Added;
         ref var removed = ref changeData.ChangedCorners.Removed;

         Assert.AreEqual(added.Count, removed.Count);

         for (int i = added.Count - 1; i >= 0; --i)
         {
            var addedCorner = added[i];

            for (int j = removed.Count - 1; j >= 0; --j)
            {
               var removedCorner = removed[j];

               if (addedCorner.RoughlyExactValueEquals(removedCorner))
               {
                  added.RemoveAt(i);
                  removed.RemoveAt(j);

                  break;
               }
            }
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private Rect GetRegionBroadPhase(GridConnectivityModifierPayload modifier) =>
         modifier.MapModificationData.OccluderBounds;

      [MethodImpl(MethodImplOptions.NoInlining)]
      private Rect GetRegionTightBound(GridConnectivityModifierPayload modifier) =>
         ((OrientedExtents2) modifier.MapModificationData.AsSimExtents).BoundingRect;

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void BeginGridVGChangeData(
         GridConnectivityModifierPayload modifier, GridChangeType changeType)
      {
         this.mGridChangeData.BeginChangeApply(
            changeType,
            modifier.MapModificationData.PathChanges.ChangeID,
            modifier.MapModificationData.OccluderBounds);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EndGridVGChangeData(
         GridConnectivityModifierPayload modifier)
      {
         this.mGridChangeData.GenerationId =
            modifier.MapModificationData.PathChanges.ChangeID;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ApplyGridChangeData(
         ConvexHullRefreshTiming timing)
      {
         if (timing == ConvexHullRefreshTiming.AfterModification)
         {
            var consistencyRecord =
            this.Simulation.ConsistencyRecord;

            var resultNote = this.mVisibilityGraph.ApplyVisibilityChanges(this.mGridChangeData);
            this.mVisibilityGraph.Commit(consistencyRecord);
            var resultCorner = this.mCornerDistanceLayer.ApplyChanges(resultNote, VisibilityGraph.kProgressiveCornerSideCount);
            this.mCornerDistanceLayer.Commit(consistencyRecord);
            this.mGaps.ClusterChangedCorners(resultCorner, consistencyRecord, this.GameSim.Scheduler);
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void FindCornerCells(
         GridConnectivityModifierPayload modifier,
         Collection<ConvexCorner> foundCorners,
         Collection<ushort> obstacleGenerators,
         Collection<ushort> connectedComponents,
         HashSet<ushort> touchedObstacleIDs)
      {
         var changedCorners = modifier.MapModificationData.PathChanges;
         var modificationEdges = modifier.MapModificationData.ObsMod == 1 ?
            changedCorners.Added : changedCorners.Removed;

         if (modificationEdges.Count == 0)
            return;

         for (int i = 0, count = modificationEdges.Count; i < count; ++i)
         {
            var convexCorner = modificationEdges[i];

            this.FindCornersGeneratedByCell(
               convexCorner.Cell,
               foundCorners,
               obstacleGenerators);
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void FindCornersMeetingCell(
         GridCellID cell,
         Collection<ConvexCorner> foundCorners,
         Collection<ushort> obstacleGenerators,
         Collection<ushort> connectedComponents,
         HashSet<ushort> touchedObstacleIDs)
      {
         var cellRenderTransform =
            this.mGridRect.GetWorldExtents(cell);

         var ccwLeft = cellRenderTransform.TopLeft;
         var ccwBottom = cellRenderTransform.TopRight;
         var ccwTop = cellRenderTransform.BottomLeft;
         CheckAndProcessCorner(new GridInteriorVertex(ccwTop, ccwLeft, ccwBottom), foundCorners, obstacleGenerators, connectedComponents, touchedObstacleIDs);
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CheckAndProcessCorner(GridInteriorVertex cornerCandidate, Collection<ConvexCorner> foundCorners, Collection<ushort> obstacleGenerators, Collection<ushort> connectedComponents, HashSet<ushort> touchedObstacleIDs)
      {
         mInteriorVertexCondenser.Add(cornerCandidate);
         ConvexHullGenerater.TryGetCornerGenerationInfo(
            this.mGridRect,
            cornerCandidate,
            out var foundCorner,
            out var obstacleGenerator,
            out var connectedComponent,
            out bool isExternallyConnected);



         if (!foundCorner.IsValid ||
            !connectedComponent.IsValid)
            return;

         if (isExternallyConnected && !touchedObstacleIDs.Contains(foundCorner.Id))
         {
            touchedObstacleIDs.Add(foundCorner.Id);
            Debug.LogFormat("Corner Added from found Corner.Added obstacle {0}", foundCorner.Id);
         }

         var uninflatedObstacleMap = this.mObstacleConvexHulls.Uninflated;

         if (uninflatedObstacleMap.TryGetGeneratorID(
                obstacleGenerator,
                connectedComponent,
                out var connectedHullID) &&
             connectedHullID == foundCorner.Id)
            return;

         foundCorners.Add(foundCorner);
         obstacleGenerators.Add(obstacleGenerator);
         connectedComponents.Add(connectedComponent);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void FindCornersGeneratedByCell(
         GridCellID blockedCell,
         Collection<ConvexCorner> foundCornerAccumulator,
         Collection<ushort> obstacleGeneratorsForFoundCorners)
      {
         var corner = new ConvexCornerGenerator(Facing45.RightSide);

         var cornerCells = corner.CornerCells;
         Assert.AreEqual(4, cornerCells.Length);

         for (int i = 0; i < 4; ++i, corner.Face45Clockwise())
         {
            var originCell = blockedCell.GetNeighborCell(cornerCells[cornerCells.Length - 1 - i]);

            var upCell = originCell.GetNeighborCell(cornerCells[2]);

            if (BoolExtensions.testFalseALL(this.mGridRect.IsValidCell(originCell), this.mGridRect.IsValidCell(upCell), this.IsCellUnblocked(originCell), this.IsCellUnblocked(upCell)))
               continue;

            var rightCell = upCell.GetNeighborCell(cornerCells[1]);

            if (BoolExtensions.testFalseALL(this.mGridRect.IsValidCell(rightCell), this.IsCellUnblocked(rightCell), this.mGridRect.IsValidCell(blockedCell), !this.IsCellUnblocked(blockedCell)))
               continue;

            var state = this.mObstacleConvexHulls.Inflated.GetState(blockedCell);
            
            if (state.RefCount < 1)
               continue;

            var upCellState =
               this.mObstacleConvexHulls.Inflated.GetState(upCell);

            var cellRenderTransform =
               this.mGridRect.GetWorldExtents(originCell);

            var topLeft = cellRenderTransform.TopLeft;
            var bottomRight = cellRenderTransform.BottomRight;

            var facing45 = corner.Facing45;
            var cornerSource =
               upCellState.CornerSource == Facing45.None
               ? state.CornerSource
               : upCellState.CornerSource;

            if
            (
               facing45 == Facing45.RightSide ||
               facing45 == Facing45.BottomSide
            )
            {
               for (int j = 0; j < 6 - 2; ++j)
               {
                  var ccwLeft = topLeft.Ccw45Step(cornerSource, j);
                  var ccwBottom =
                     bottomRight.Ccw45Step(
                        cornerSource, j - corner.CornerDiff);

                  var ccwRight =
                     ccwLeft.Ccw45Step(Facing45.BottomSide, 2);

                  if (GridRect.IsRightOf_CCW(ccwLeft, ccwBottom) &&
                      GridRect.IsBelowOf_CCW(ccwRight, ccwBottom))
                  {
                     var ccwTopLeft =
                        new Vector2
                        (
                           ccwLeft.X,
                           ccwBottom.Y);

                     var ccwBottomRight =
                        new Vector2
                        (
                           ccwRight.X,
                           ccwBottom.Y);

                     cornerSource = facing45;

                     
                     this.CheckAndProcessCorner(
                        new GridInteriorVertex(ccwLeft, ccwTopLeft, ccwBottomRight),
                        foundCornerAccumulator,
                        obstacleGeneratorsForFoundCorners,
                        new Collection<ushort>(),
                        new HashSet<ushort>()
                        );
                  }
               }
            }
            else
            {
               Assert.AreEqual(Facing45.LeftSide, facing45);

               for (int j = 0; j < 6 - 2; ++j)
               {
                  var ccwLeft = topLeft.Ccw45Step(cornerSource, j);

                  var ccwBottom =
                     bottomRight.Ccw45Step(
                        cornerSource, j - corner.CornerDiff);

                  var ccwRight =
                     ccwLeft.Ccw45Step(Facing45.BottomSide, 2);

                  if (GridRect.IsRightOf_CCW(ccwBottom, ccwLeft) &&
                      GridRect.IsBelowOf_CCW(ccwBottom, ccwRight))
                  {
                     var ccwTopLeft =
                        new Vector2
                        (
                           ccwLeft.X,
                           ccwRight.Y);

                     var ccwBottomRight =
                        new Vector2
                        (
                           ccwBottom.X,
                           ccwBottom.Y);

                     cornerSource = facing45;

                     
                     this.CheckAndProcessCorner(
                        new GridInteriorVertex(ccwLeft, ccwTopLeft, ccwBottomRight),
                        foundCornerAccumulator,
                        obstacleGeneratorsForFoundCorners,
                        new Collection<ushort>(),
                        new HashSet<ushort>()
                        );
                  }
               }
            }
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ModifyOccupancyAndPostGridChanges(
         Entity<Sim> modifierEntity,
         GridConnectivityModifierPayload modifier,
         OccupancyModificationMode mode)
      {
         var modificationMap = this.mEntityOccupancyGridLayer;
         var state = modifier.MapModificationData.OccupancyModifier == ObstacleModifier.Yes? 1 : 0;

         if ((state & 1) != 0)
            modificationMap.FillWithOccupant(
               modifier.MapModificationData);

         if ((state & 2) != 0)
            modificationMap.UnfillOccupant(
               modifier.MapModificationData);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void DoUnmodifyMap(
         GridModifierPayloads payloads)
      {
         var modificationMap = this.mEntityOccupancyGridLayer;
         var cellIDList = this.mCellScratchPad;
         
         GridRect.RasterizeLocationsFromPolygon(
            this.mGridRect,
            cellIDList,
            payloads.Connectivity.MapModificationData.AsSimExtents.AsArray,
            payloads.Connectivity.MapModificationData.PathChanges.ChangeID);

         var connectivityLayer = this.GameSim.Simulation.GridService.PathfindingMapData;
         var connectivityMap = connectivityLayer.GridVGGraph;

         using (this. GameSim.Simulation.ConsistencyRecord .PushConsistencyCheckActionScope("RasterizeFromGridMapModifierPayload"))
         {
            var consistencyRecord =
               this.GameSim. Simulation.ConsistencyRecord;

            for (int i = 0, count = cellIDList.Count; i < count; ++i)
            {
               var cell = cellIDList[i];

               var currentCell =
                  this.GetCurrentGridCellIDOnMap(cell, payloads.Connectivity);

#if DEBUG_SIMULATION_BUILD
               if (!connectivityMap.IsInObstacleFootprint(cell))
                  continue;
#endif

               ConvexObstacleMap.SetCellValues(
                  connectivityMap,
                  cell,
                  mPathfindingRevertStates.Get(cell),
                  mPathModifierScratchPad,
                  0,
                  true,
                  0);

               if (this.mUnbuildableRevertStates.TryGetValue(
                      payloads.Connectivity.MapModificationData.PathChanges.MeshID,
                      out var revertUnbuildableMap))
               {
                  int revertState = revertUnbuildableMap.Get(cell);

                  if
                  (
                     revertState != -1 &&
                     revertState ==
                     payloads.Connectivity.MapModificationData.PathChanges.MeshID
                  )
                  {
                     var unbuildableMap =
                        this.GameSim.Simulation.GridService.UnbuildableLayer;

                     bool occupied =
                        unbuildableMap.IsUnbuildable(cell) ||
                        unbuildableMap.IsProdUnbuildable(cell);

                     if (!occupied)
                        unbuildableMap.Unset(cell, mUnbuildableModifierScratchPad, 0);

                     revertUnbuildableMap.Remove(cell);
                  }
               }
            }

            modificationMap.RemoveOccupant(payloads.Connectivity.MapModificationData, connectivityLayer.GridUnbuildableMap);

            if (!payloads.ObstMod.IsInValid)
            {
               consistencyRecord.ConsistencyCheckEntityProcessCacheTickets.Add(
                  consistencyRecord.GetConsistencyCheckEntityProcessCacheTicket(
                     this.EntityProcess));

               ConvexHullGenerater.TryGenerateConvexHull(Optionals<ConvexHullGenerater>.kNull, consistencyRecord);
            }
         }
         this.mPathfindingMapData.mGeneratorFactory.RemoveMesh(payloads.Connectivity.MapModificationData.PathChanges.ChangeID,mGridChangeData,this.GameSim.Simulation.ConsistencyRecord);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private GridCellID GetCurrentGridCellIDOnMap(
         GridCellID cellInFoundation,
         GridConnectivityModifierPayload modifier)
      {
         var cellIDList = this.mCellTransitionList;

         cellIDList.Clear();
         this.GetPartialIteratorBounds(
            modifier, out var fromCell, out var toCell);

         var partialIterator =
            modifier.GetPartialIterator(this.mGridRect, fromCell, toCell);

         while (partialIterator.HasNext())
         {
            var cell = partialIterator.Next();
            cellIDList.Add(cell);
         }

         ConvexObstacleMap.SortLexicographically1D(cellIDList);

         int index =
            ConvexObstacleMap.LexicoIndexOf(
               cellIDList, cellInFoundation);
         Assert.AreNotEqual(-1, index);

         cellIDList.Clear();

         modifier.GetFullIterator(this.mGridRect).WriteToCollectionInBackToFrontOrder(cellIDList);
         ConvexObstacleMap.SortLexicographically1D(cellIDList);

         return cellIDList[index];
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void GetPartialIteratorBounds(
         GridConnectivityModifierPayload modifier, out GridCellID fromCell, out GridCellID toCell)
      {
         var mapModification = modifier.MapModificationData;
         
         GridCellID oldCell = mapModification.Cell;
         var sim = modifier.Simulation;
   
         {
            var simCellID = this.mPathfindingMapData.CellIDToSimCellID(oldCell);
            var entityBounds = mapModification.AsSimExtents;

            var requiresData1 =
               sim.GridService.PathfindingMapData
                  .GridVGGraph.IsWithinObsGenerationPad(simCellID, entityBounds);
      
            var cellToOccupy = 
               requiresData1
                  ? mGridRect.GetImmediateMinCornerCell(simCellID)
                  : simCellID;
         

            fromCell = cellToOccupy;

         }

         {
            var simCellID = this.mPathfindingMapData.CellIDToSimCellID(oldCell);
            var entityBounds = mapModification.AsSimExtents;

            var requiresData1 =
            sim.GridService.PathfindingMapData
                  .GridVGGraph.IsWithinObsGenerationPad(simCellID, entityBounds);
            
            var cellToOccupy =
               requiresData1
                  ? mGridRect.GetImmediateMaxExclusiveCornerCell(simCellID)
                  : mGridRect.GetPostMaxCell(simCellID);
      
            

            toCell = cellToOccupy;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ModifyMapEventHandler(ModifyMapEvent ev)
      {
         this.mPendingModifierEntities.Add(ev.MapModification.Occluder);
         this.mPendingUnmodifies.Add(
            new GridModifierPayloads
            (
               ev.MapModification.Cell,
               ev.ObsMod
            ));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EntityLifetimeStageEventHandler(
         EntityLifetimeStageEvent<Sim> ev)
      {
         if (ev.Entity.Id.Raw !=
             this.Simulation.ConsistencyRecord.EventCommandTicket.AssociatedId)
            return;

         this.mPendingModifierEntities.Remove(ev.Entity);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<DebugDraw>.Bind(DebugDraw service) =>
         this.mDebugDraw = service;

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<DebugDraw>.Unbind(DebugDraw service) =>
         this.mDebugDraw = null;

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<GameAttributes>.Bind(GameAttributes service) {}
      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<GameAttributes>.Unbind(GameAttributes service) {}

      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<RTSGameMap>.Bind(RTSGameMap service) {}
      [MethodImpl(MethodImplOptions.NoInlining)]
      void IUse<RTSGameMap>.Unbind(RTSGameMap service) {} 
   }
}
