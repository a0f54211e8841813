/*
 * Tuning values that InfluenceMapClusterHelper reads when it matches clusters to trackers and
 * moves tracker states between frames. The expanding flag of Update picks the first rate of each
 * pair or the second.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
  public struct InfluenceMapClusterUpdateParameters
    : System.IEquatable<InfluenceMapClusterUpdateParameters>
  {
    #region Fields

    /// <summary>
    /// Lerp factor for the bounds corners when Update runs with expanding true, as TrackClusters
    /// does when it ages every existing tracker.
    /// </summary>
    public readonly Real BoundsExpansionRate;
    /// <summary>
    /// Lerp factor for the bounds corners when expanding is false, as in the shrink step for
    /// unmatched trackers.
    /// </summary>
    public readonly Real BoundsContractionRate;
    /// <summary>
    /// Step rate for Median and Sum when expanding is true.
    /// </summary>
    public readonly Real ValueIncreaseRate;
    /// <summary>
    /// Step rate for Median and Sum when expanding is false.
    /// </summary>
    public readonly Real ValueDecreaseRate;
    /// <summary>
    /// Exclusive limit on the distance between a cluster centroid and a tracker target for a match,
    /// so a target exactly this far away is not matched.
    /// </summary>
    public readonly Real MaxClusterDistance;
    public readonly Real MinArea;

    #endregion

    #region Constructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public InfluenceMapClusterUpdateParameters(
      Real boundsExpansionRate,
      Real boundsContractionRate,
      Real valueIncreaseRate,
      Real valueDecreaseRate,
      Real maxClusterDistance,
      Real minArea)
    {
      BoundsExpansionRate = boundsExpansionRate;
      BoundsContractionRate = boundsContractionRate;
      ValueIncreaseRate = valueIncreaseRate;
      ValueDecreaseRate = valueDecreaseRate;
      MaxClusterDistance = maxClusterDistance;
      MinArea = minArea;
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(InfluenceMapClusterUpdateParameters other)
    {
      // Exact comparison of all six values.
      return
        BoundsExpansionRate == other.BoundsExpansionRate &&
        BoundsContractionRate == other.BoundsContractionRate &&
        ValueIncreaseRate == other.ValueIncreaseRate &&
        ValueDecreaseRate == other.ValueDecreaseRate &&
        MaxClusterDistance == other.MaxClusterDistance &&
        MinArea == other.MinArea;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator ==(
      InfluenceMapClusterUpdateParameters a, 
      InfluenceMapClusterUpdateParameters b)
    {
      return a.Equals(b);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator !=(
      InfluenceMapClusterUpdateParameters a, 
      InfluenceMapClusterUpdateParameters b)
    {
      return !a.Equals(b);
    }

    #endregion
  }
}
