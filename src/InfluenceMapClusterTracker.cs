/*
 * Immutable per-frame record of one tracked cluster: its age, peak sum, a displayed Current state
 * that moves toward Target, the Previous state and the last matched cluster. TrackClusters never
 * changes a tracker in place. Each frame it builds replacements, so a tracker's fields are fixed
 * once constructed.
 */
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
  public struct InfluenceMapClusterTracker<T>
    : System.IEquatable<InfluenceMapClusterTracker<T>>
    where T : struct, System.IEquatable<T>
  {
    #region Static Fields

    /// <summary>
    /// None equals default, whose Target is the default state, and TrackClusters never keeps a
    /// tracker with a default Target.
    /// </summary>
    public static readonly InfluenceMapClusterTracker<T> None =
      default(InfluenceMapClusterTracker<T>);

    #endregion

    #region Fields

    /// <summary>
    /// Grows by deltaTime on each TrackClusters call and restarts from zero when a matched
    /// cluster's state differs from Target.
    /// </summary>
    public readonly Real Age;
    /// <summary>
    /// The largest cluster Sum seen while this tracker was matched.
    /// </summary>
    public readonly Real MaxSum;
    public readonly InfluenceMapClusterState Current;
    /// <summary>
    /// Set to the cluster's state when the tracker is created and carried forward unchanged after
    /// that.
    /// </summary>
    public readonly InfluenceMapClusterState Previous;
    public readonly InfluenceMapClusterState Target;
    public readonly InfluenceMapCluster<T> Cluster;

    #endregion

    #region Constructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public InfluenceMapClusterTracker(
      Real age,
      Real maxSum,
      InfluenceMapClusterState current,
      InfluenceMapClusterState previous,
      InfluenceMapClusterState target,
      InfluenceMapCluster<T> cluster)
    {
      Age = age;
      MaxSum = maxSum;
      Current = current;
      Previous = previous;
      Target = target;
      Cluster = cluster;
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(InfluenceMapClusterTracker<T> other)
    {
      // Equality includes Cluster, so two trackers with identical states but different clusters
      // are not equal.
      return 
        Age == other.Age &&
        MaxSum == other.MaxSum &&
        Current == other.Current &&
        Previous == other.Previous &&
        Target == other.Target &&
        Cluster == other.Cluster;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator ==(
      InfluenceMapClusterTracker<T> a, 
      InfluenceMapClusterTracker<T> b)
    {
      return a.Equals(b);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator !=(
      InfluenceMapClusterTracker<T> a, 
      InfluenceMapClusterTracker<T> b)
    {
      return !a.Equals(b);
    }

    #endregion
  }
}
