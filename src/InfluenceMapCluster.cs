/*
 * A pooled set of grid cells forming one cluster of an influence map, plus a cached summary state.
 * Reserve(influenceMap) takes an instance from the static pool and binds it to the map, and Add
 * and Contains manage the cells. UpdateStatsAndBounds recomputes State through
 * InfluenceMapClusterHelper from the bound map and the current cells.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64Math;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public class InfluenceMapCluster<T>
    : StaticallyPooledObjectBase<InfluenceMapCluster<T>>
    where T : struct, System.IEquatable<T>
  {
    #region Constants

    private const int kDefaultCollectionSize = 32;

    #endregion

    #region Fields

    InfluenceMap<T> mInfluenceMap;
    readonly BBIHashSet<GridCellID> mCells = new BBIHashSet<GridCellID>(
      kDefaultCollectionSize, () => 0, x => x);

    /// <summary>
    /// Assigned only by UpdateStatsAndBounds and not reset in OnReturnToPool, so a reused cluster
    /// shows the previous owner's state until it is updated again.
    /// </summary>
    InfluenceMapClusterState mState;

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static InfluenceMapCluster<T> Reserve(InfluenceMap<T> influenceMap)
    {
      var instance = Reserve();
      instance.mInfluenceMap = influenceMap;
      return instance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Add(GridCellID cell)
    {
      mCells.Add(cell);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Contains(GridCellID cell)
    {
      return mCells.Contains(cell);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStatsAndBounds()
    {
      // Run this once the cell set is complete, because State does not follow later Add calls.
      mState = InfluenceMapClusterHelper<T>.CalcClusterState(mInfluenceMap, this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnReturnToPool()
    {
      // Clearing cells and dropping the map means a pooled instance keeps no link to its old map
      // or cells.
      mCells.Clear();
      mInfluenceMap = null;
    }

    #endregion

    #region Properties

    public int Count => mCells.Count;
    public InfluenceMapClusterState State { get => mState; private set => mState = value; }
    public BBIHashSet<GridCellID> Cells => mCells;

    #endregion
  }
}
