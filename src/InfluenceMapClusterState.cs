/*
 * Value-type summary of a cluster: a centroid, a radius, a median, a value sum and bounds.
 * CalcClusterState builds it for live clusters and Update builds it for interpolated tracker
 * states. Equality is exact and compares every field.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
  public struct InfluenceMapClusterState
    : System.IEquatable<InfluenceMapClusterState>
  {
    #region Fields

    public Vector2 Centroid;
    /// <summary>
    /// When built by CalcClusterState this is the largest cell distance from the centroid, and when
    /// built by Update it is the length of the bounds diagonal.
    /// </summary>
    public Real Radius;
    public Real Median;
    public Real Sum;
    public Rect Bounds;

    #endregion

    #region Constructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public InfluenceMapClusterState(
      Vector2 centroid,
      Real radius,
      Real median,
      Real sum,
      Rect bounds)
    {
      Centroid = centroid;
      Radius = radius;
      Median = median;
      Sum = sum;
      Bounds = bounds;
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static InfluenceMapClusterState EmptyCluster(Vector2 centroid)
    {
      // All values are zero and placed at the given centroid; TrackClusters builds it as the
      // starting value before each tracker update.
      return new InfluenceMapClusterState(
        centroid,
        Real.Zero,
        Real.Zero,
        Real.Zero,
        Rect.Create(centroid, Vector2.Zero));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(InfluenceMapClusterState other)
    {
      // Exact comparison matters because TrackClusters uses default(InfluenceMapClusterState) as a
      // claimed-slot marker and treats any differing field as a new target.
      return 
        Centroid == other.Centroid &&
        Radius == other.Radius &&
        Median == other.Median &&
        Sum == other.Sum &&
        Bounds == other.Bounds;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator ==(
      InfluenceMapClusterState a, 
      InfluenceMapClusterState b)
    {
      return a.Equals(b);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator !=(
      InfluenceMapClusterState a, 
      InfluenceMapClusterState b)
    {
      return !a.Equals(b);
    }

    #endregion
  }
}
