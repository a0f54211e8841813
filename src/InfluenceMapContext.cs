/*
 * Bundles the influence maps and the two numeric limits used when targeting into one immutable
 * value. It provides an empty None value and an equality test that compares the map objects by
 * identity and the two numbers by value.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Holds the influence maps necessary to target an entity. This data
    /// may change and be specified by custom subroutines for attack behvaior.
    /// </summary>
    public struct InfluenceMapContext
    {
        /// <summary>
        /// The empty context has no targeting maps, no active map, and a zero search radius and
        /// minimum score, so any context can be tested against it with ==.
        /// </summary>
        public static readonly InfluenceMapContext None =
            new InfluenceMapContext(Collection<InfluenceMap<int>>.None,
                                    null,
                                    Real.Zero,
                                    Real.Zero);

        public InfluenceMapContext(Collection<InfluenceMap<int>> targetingMaps,
                                   InfluenceMap<int> activeMap,
                                   Real searchRadius,
                                   Real minTargetScore)
        {
            TargetingMaps    = targetingMaps;
            ActiveMap        = activeMap;
            SearchRadius     = searchRadius;
            MinTargetScore   = minTargetScore;
        }

        public readonly Collection<InfluenceMap<int>> TargetingMaps;
        public readonly InfluenceMap<int> ActiveMap;
        public readonly Real SearchRadius;
        public readonly Real MinTargetScore;

        /// <summary>
        /// Two contexts are equal only when they hold the very same map objects, not merely maps
        /// with equal contents, and the same radius and score.
        /// </summary>
        public static bool operator==(InfluenceMapContext c1, InfluenceMapContext c2)
        {
            return ReferenceEquals(c1.TargetingMaps, c2.TargetingMaps) &&
                   ReferenceEquals(c1.ActiveMap, c2.ActiveMap) &&
                   c1.SearchRadius == c2.SearchRadius &&
                   c1.MinTargetScore == c2.MinTargetScore;
        }

        /// <summary>
        /// Spelled out as the exact negation of the == test, so the two operators cannot disagree.
        /// </summary>
        public static bool operator!=(InfluenceMapContext c1, InfluenceMapContext c2)
        {
            return !(ReferenceEquals(c1.TargetingMaps, c2.TargetingMaps) &&
                     ReferenceEquals(c1.ActiveMap, c2.ActiveMap) &&
                     c1.SearchRadius == c2.SearchRadius &&
                     c1.MinTargetScore == c2.MinTargetScore);
        }
    }
}
