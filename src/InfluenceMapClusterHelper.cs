/*
 * Finds connected groups of active cells in an influence map, measures each group, and follows
 * groups across frames with smoothed tracker states. FindClusters walks every cell and flood-fills
 * from each active cell not yet claimed, using the static mAssignedCells set, which is shared by
 * all calls for the same T and cleared at the start of each search. A cluster's State comes from
 * CalcClusterState through InfluenceMapCluster.UpdateStatsAndBounds, and TrackClusters reads that
 * State, so clusters must be updated before they are tracked. TrackClusters pairs clusters with
 * trackers through FindClosestTrackerWithinRange and moves tracker states with Update.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Maths;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64Math;
using System;
using System.Runtime.CompilerServices;

using MathUnsafe = Carbon.Core.Unsafe.Mathf;

namespace Carbon.Simulation
{
  public static class InfluenceMapClusterHelper<T>
    where T : struct, System.IEquatable<T>
  {
    #region Constants

    private const int kDefaultHashSetSize = 512;

    #endregion

    #region Static Fields

    /// <summary>
    /// Cells already placed in a cluster during the current search; a cell in here is never a seed
    /// or a joiner again, so each active cell lands in one cluster per search.
    /// </summary>
    static readonly BBIHashSet<GridCellID> mAssignedCells = new BBIHashSet<GridCellID>(
      kDefaultHashSetSize,
      () => 0,
      x => x);

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void FindClusters(
      InfluenceMap<T> influenceMap,
      Collection<InfluenceMapCluster<T>> clusters,
      GridCellNeighbour[] searchNeighbours,
      Func<Number<T>, bool> cellIsActivePredicate)
    {
      // Only reset if there are any, as searching clusters is pretty much a no-op otherwise
      if (influenceMap.CellCount > 0)
      {
        // Clearing first drops the cells claimed by the previous search, which would otherwise
        // block every new cluster.
        mAssignedCells.Clear();

        // The walk starts at the default cell ID and advances with GetNextIterateElement, visiting
        // CellCount cells in the map's own order.
        GridCellID index = default;
        int searchCount = influenceMap.CellCount;

        for (int count = 0; count < searchCount; count++)
        {
          var cell = influenceMap[index];
          var isActive = cellIsActivePredicate(cell);
          // A cell reached by an earlier flood fill is skipped, so a cluster is only started from
          // an active cell that no earlier cluster claimed.
          if (isActive && !mAssignedCells.Contains(index))
          {
            // Clusters come from the pool bound to this map, and their State is not computed here.
            var cluster = InfluenceMapCluster<T>.Reserve(influenceMap);

            SearchConnectedNeighbours(
              index,
              influenceMap,
              cluster,
              searchNeighbours,
              cellIsActivePredicate);

            // Clusters are appended; the caller's collection is not cleared here, so clusters from
            // earlier calls stay unless the caller removes them.
            clusters.Add(cluster);
          }

          influenceMap.GetNextIterateElement(ref index);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static InfluenceMapClusterState CalcClusterState(
      InfluenceMap<T> influenceMap,
      InfluenceMapCluster<T> cluster)
    {
      // The centroid is weighted by cell value: cells at (0,0) with value 1 and (2,0) with value 3
      // give weightedCenter (0*1+2*3)/4 = (1.5,0) and sum 4.
      var sum = Real.Zero;

      var weightedCenter = Vector2.Zero;
      foreach (var id in cluster.Cells)
      {
        var pos = influenceMap.GetCellWorldPosition(id);
        var value = (Real)influenceMap[id];
        var weightedPos = pos * value;
        weightedCenter += weightedPos;
        sum += value;
      }
      weightedCenter /= sum;

      // The radius is the largest distance from the weighted centroid to any cell position, which
      // is 1.5 in the example above, from the cell at (0,0).
      var maxDistance = Real.Zero;
      foreach (var id in cluster.Cells)
      {
        var pos = influenceMap.GetCellWorldPosition(id);
        var dist = (weightedCenter - pos).Magnitude;
        maxDistance = Maths.Max(in maxDistance, in dist);
      }

      // Median is the sum divided by the cell count, so the example gives 4/2 = 2.
      var median = sum / Countf.Convert(cluster.Count);

      // Bounds use plain cell positions, without value weighting.
      var bounds = CalcClusterBounds(influenceMap, cluster);

      return new InfluenceMapClusterState(
        weightedCenter,
        maxDistance,
        median,
        sum,
        bounds);
    }

    /// <summary>
    /// Per frame: old trackers are aged, each cluster is matched to the nearest tracker target
    /// within MaxClusterDistance, unmatched clusters start new trackers, then every unmatched old
    /// tracker is replaced by its shrinking form.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TrackClusters(
      InfluenceMap<T> influenceMap,
      Collection<InfluenceMapCluster<T>> clusters,
      Collection<InfluenceMapClusterTracker<T>> trackers,
      Real deltaTime,
      InfluenceMapClusterUpdateParameters updateParameters)
    {
      // local function to update tracker
      void UpdateTracker(
        InfluenceMapClusterTracker<T> tracker,
        ref InfluenceMapClusterState updatedState,
        Real scale,
        bool expanding)
      {
        // The interpolation factor is deltaTime/Age, clamped to [0,1]: deltaTime 0.1 with Age 0.5
        // gives t 0.2, while a tracker aged exactly one step gets t 1, as new trackers do on their
        // next frame when deltaTime stays the same.
        var t = Maths.Max(Real.Zero, Maths.Min(deltaTime / tracker.Age, Real.One));
        // Update moves from Current toward Target, and the expanding flag picks the increase and
        // expansion rates instead of the decrease and contraction ones.
        updatedState = Update(tracker.Current, tracker.Target, updateParameters, t, expanding);
      }

      // local function to separate time progression logic from age / target updates
      void UpdateTrackers(
        in ReadonlyCollection<InfluenceMapClusterTracker<T>> oldTrackers, 
        Collection<InfluenceMapClusterTracker<T>> updatedTrackers)
      {
        foreach (var tracker in oldTrackers)
        {
          var updatedState = InfluenceMapClusterState.EmptyCluster(tracker.Target.Centroid);
          UpdateTracker(tracker, ref updatedState, Real.Zero, true);

          // Every old tracker is re-added in its original order with Age advanced by deltaTime, so
          // slot i of updatedTrackers still matches slot i of trackersPendingRemoval in the loops
          // below.
          var updatedTracker = new InfluenceMapClusterTracker<T>(
            tracker.Age + deltaTime,
            tracker.MaxSum,
            updatedState,
            tracker.Previous,
            tracker.Target,
            tracker.Cluster);

          updatedTrackers.Add(updatedTracker);
        }
      }

      // Copy previous list, as we need to empty the tracker collection for processing
      using (var oldTrackers = Pools.Collections<InfluenceMapClusterTracker<T>>.Reserve(trackers))
      {
        // Trackers remaining for removal
        using (var trackersPendingRemoval = Pools.Collections<InfluenceMapClusterTracker<T>>.Reserve(oldTrackers.Collection))
        {
          // Trackers to be added at the end of the process
          using (var updatedTrackers = Pools.Collections<InfluenceMapClusterTracker<T>>.Reserve())
          {
            // trackers is cleared only after the copies above were taken, and it is refilled at
            // the end from updatedTrackers.
            trackers.Clear();
            UpdateTrackers(oldTrackers.ReadonlyCollection, updatedTrackers.Collection);

            // Move existing trackers to target
            foreach (var cluster in clusters)
            {
              // If cluster has no previous representation (no tracker), add as is
              var closestTrackerIndex = FindClosestTrackerWithinRange(
                cluster, updatedTrackers.Collection, updateParameters.MaxClusterDistance);
              // A negative index means no tracker target lies strictly within MaxClusterDistance
              // of this cluster's centroid.
              if (closestTrackerIndex < 0)
              {
                // A new tracker starts with Age equal to deltaTime and with Current, Previous and
                // Target all equal to the cluster's state.
                var tracker = new InfluenceMapClusterTracker<T>(
                  deltaTime,
                  cluster.State.Sum,
                  cluster.State,
                  cluster.State,
                  cluster.State,
                  cluster);

                updatedTrackers.Collection.Add(tracker);
                continue;
              }

              // Else try and update the closest tracker state + age w/ dt time step
              var advancedTracker = updatedTrackers.Collection[closestTrackerIndex];
              // The state is compared with Target by exact field equality, so any change in
              // centroid, radius, median, sum or bounds counts as a new target.
              var clusterState = cluster.State;
              var trackerAge = advancedTracker.Age;
              // When the target changes, age restarts at zero. The matched slot is always set to
              // default. The default slot stops a later cluster from matching the same tracker.
              if (clusterState != advancedTracker.Target)
              {
                var currentState = advancedTracker.Current;

                trackerAge = Real.Zero;
                currentState = default;
                UpdateTracker(advancedTracker, ref currentState, Real.One, false);
                UpdateTracker(advancedTracker, ref currentState, Real.Zero, true);

              }

              // Remove closest from "in range list"
              updatedTrackers.Collection[closestTrackerIndex] = default;

              // Previous is carried forward unchanged; in this code it only takes a new value when
              // a tracker is first created.
              var previous = advancedTracker.Previous;

              // The replacement keeps the aged Current, raises MaxSum to the larger of the old
              // peak and this cluster's sum, and takes the cluster's state as Target.
              var trackedtracker = new InfluenceMapClusterTracker<T>(
                trackerAge + deltaTime,
                Maths.Max(advancedTracker.MaxSum, cluster.State.Sum),
                advancedTracker.Current,
                previous,
                cluster.State,
                cluster);

              // Appended entries sit past the old-tracker range, so the shrink loop below never
              // visits them, but they can still be matched by later clusters in this loop.
              updatedTrackers.Collection.Add(trackedtracker);
            }

            // Shrink/remove remaining old trackers
            for (int i = 0, c = trackersPendingRemoval.Collection.Count; i < c; ++i)
            {
              // Matched trackers were set to default above and are not kept
              if (updatedTrackers.Collection[i].Target == default(InfluenceMapClusterState))
              {
                // A default Target marks an old tracker already claimed by a cluster, whose
                // replacement was appended above.
                continue;
              }

              // The shrink starts from the original old tracker, not from the aged copy in slot i,
              // and that copy is then overwritten.
              var tracker = trackersPendingRemoval.Collection[i];
              var updatedState = InfluenceMapClusterState.EmptyCluster(tracker.Target.Centroid);

              // Passing expanding false selects ValueDecreaseRate and BoundsContractionRate.
              UpdateTracker(tracker, ref updatedState, Real.Zero, false);

              var trackedtracker = new InfluenceMapClusterTracker<T>(
                tracker.Age + deltaTime,
                tracker.MaxSum,
                updatedState,
                tracker.Previous,
                tracker.Target,
                tracker.Cluster);

              // Slot i is overwritten in place, so unmatched old trackers keep their order ahead
              // of appended ones.
              updatedTrackers.Collection[i] = trackedtracker;
            }

            // commit tracker list to state, without the default slots
            foreach (var tracker in updatedTrackers.Collection)
            {
              // Claimed slots are dropped here, while their replacements, appended later, are
              // kept.
              if (tracker.Target != default(InfluenceMapClusterState))
              {
                trackers.Add(tracker);
              }
            }
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int FindClosestTrackerWithinRange(
      InfluenceMapCluster<T> cluster,
      Collection<InfluenceMapClusterTracker<T>> trackers,
      Real maxDistance)
    {
      // The search limit starts at maxDistance and shrinks to each closer hit, so only targets
      // strictly nearer than maxDistance match and ties keep the lower index; targets at distances
      // 5 and 3 with maxDistance 4 return the index of the 3, and with maxDistance 3 the result is
      // -1.
      var matchIndex = -1;
      Real minDistance = maxDistance;
      for (int i = 0, c = trackers.Count; i < c; ++i)
      {
        var tracker = trackers[i];
        // Default targets mark slots already claimed in this frame, and these slots are never
        // matched.
        if (tracker.Target == default(InfluenceMapClusterState))
        {
          continue;
        }

        var dist = (tracker.Target.Centroid - cluster.State.Centroid).Magnitude;
        if (dist < minDistance)
        {
          minDistance = dist;
          matchIndex = i;
        }
      }

      return matchIndex;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static InfluenceMapClusterState Update(
      InfluenceMapClusterState from,
      InfluenceMapClusterState to,
      InfluenceMapClusterUpdateParameters parameters,
      Real t,
      bool expanding)
    {
      // The centroid is lerped without clamping, so callers must bound t; TrackClusters clamps it
      // to [0,1].
      var centroid = Vector2.LerpUnclamped(from.Centroid, to.Centroid, t);

      var valueRate = expanding ?
        parameters.ValueIncreaseRate :
        parameters.ValueDecreaseRate;

      var boundsRate =  expanding ?
        parameters.BoundsExpansionRate :
        parameters.BoundsContractionRate;

      // Median and Sum step by the value rate and do not use t.
      var median = MathUnsafe.MoveTowardsUnclamped(from.Median, to.Median, valueRate);
      var sum = MathUnsafe.MoveTowardsUnclamped(from.Sum, to.Sum, valueRate);

      // The bounds corners are lerped by the bounds rate, which also does not depend on t.
      var boundsMin = MathUnsafe.LerpUnclamped(from.Bounds.min, to.Bounds.min, boundsRate);
      var boundsMax = MathUnsafe.LerpUnclamped(from.Bounds.max, to.Bounds.max, boundsRate);

      // Here the radius is the length of the bounds diagonal, unlike the maximum cell distance
      // from CalcClusterState: corners (0,0) and (3,4) give 5.
      var radius = (boundsMax - boundsMin).Magnitude;
      var bounds = Rect.Create(boundsMin, boundsMax);

      return new InfluenceMapClusterState(
        centroid,
        radius,
        median,
        sum,
        bounds);
    }

    /// <summary>
    /// Flood fill driven by an explicit stack of pending cells. Each cell is marked before
    /// its neighbours are visited, so cycles end.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SearchConnectedNeighbours(
      GridCellID startingCell,
      InfluenceMap<T> influenceMap,
      InfluenceMapCluster<T> cluster,
      GridCellNeighbour[] neighbours,
      Func<Number<T>, bool> cellIsActivePredicate)
    {
      // A new stack is allocated on each call, and its LIFO order makes the fill depth first,
      // which does not change the resulting set of cells.
      var pending = new System.Collections.Generic.Stack<GridCellID>();
      cluster.Add(startingCell);
      // Marking the cell here is what makes FindClusters skip it later in its walk.
      mAssignedCells.Add(startingCell);
      pending.Push(startingCell);

      while (pending.Count > 0)
      {
        var current = pending.Pop();
        foreach (ref var neighbour in neighbours.Ref())
        {
          // Offsets come from the caller's neighbour array, and results flagged invalid are
          // skipped.
          var gridIndexAndOffset = influenceMap.AddLocalNeighbourIndex(current, neighbour.index);
          if (!gridIndexAndOffset.IsValid)
          {
            continue;
          }

          var index = gridIndexAndOffset.gridIndex;
          var cell = influenceMap[index];
          var isActive = cellIsActivePredicate(cell);
          // Only active, unclaimed neighbours join, so the cluster ends up as the active cells
          // reachable from the start through active cells via the given offsets.
          if (isActive && !mAssignedCells.Contains(index))
          {
            cluster.Add(index);
            mAssignedCells.Add(index);
            pending.Push(index);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Rect CalcClusterBounds(
      InfluenceMap<T> influenceMap,
      InfluenceMapCluster<T> cluster)
    {
      // An empty cluster yields Rect.Zero.
      if (cluster.Count == 0)
      {
        return Rect.Zero;
      }

      // init bounds from the first cluster element
      var max = Vector2.Zero;
      var min = Vector2.Zero;
      var isFirst = true;

      // calc bounds by min / max'ing all cluster elements
      foreach (var id in cluster.Cells)
      {
        var pos = influenceMap.GetCellWorldPosition(id);
        // The first position seeds both corners, so the zero starting values never stay as a
        // corner when all cells lie away from the origin.
        if (isFirst)
        {
          max = pos;
          min = pos;
          isFirst = false;
        }
        max = Maths.Max(in max, in pos);
        min = Maths.Min(in min, in pos);
      }

      return Rect.Create(min, max);
    }

    #endregion
  }
}
