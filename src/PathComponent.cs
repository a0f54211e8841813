/*
 * Pooled simulation component holding a unit's path. It stores the destination, an optional
 * fallback destination, the path nodes in reverse order and two waypoint flags. Release resets
 * every field, and GetChecksum folds the flags, node count and both destinations into one value.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling.Tracking;
using Carbon.Core.Checksumming;
using Carbon.Core.Pathfinding;

namespace Carbon.Simulation
{
    /// <summary>
    /// Stores the pathfinding information for a mobile unit.
    /// </summary>
    public sealed class PathComponent : PooledComponentBase<Sim, PathComponent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            PathDestination = Vector2.Zero;

            FallbackDestination = Vector2.Zero;
            UseFallback = false;

            // ReversedPath is readonly, so it is emptied rather than replaced, and the same
            // collection is reused by the next owner.
            ReversedPath.Clear();
            ForcePathToWaypointValidation = false;
            WaypointCrossed = false;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            var checksum = StableChecksumComputer.kSeed;

            checksum = Checksum32.Compute(ForcePathToWaypointValidation ? 1 : 0, checksum);
            checksum = Checksum32.Compute(WaypointCrossed ? 1 : 0, checksum);
            // Only the node count is mixed in, not the nodes. Two paths of equal length to the
            // same destination therefore checksum alike.
            checksum = Checksum32.Compute(ReversedPath.Count, checksum);
            checksum = Checksum32.Compute(PathDestination.x, checksum);
            checksum = Checksum32.Compute(PathDestination.y, checksum);
            checksum = Checksum32.Compute(UseFallback?1:0, checksum);
            // The fallback destination is mixed in even when UseFallback is false.
            checksum = Checksum32.Compute(FallbackDestination.x, checksum);
            checksum = Checksum32.Compute(FallbackDestination.y, checksum);

            return checksum;
        }
        
        /// <summary>
        /// Passed to the ReversedPath constructor as the expected number of waypoints.
        /// </summary>
        private const int kExpectedWaypointCount = 100;

        public Vector2 PathDestination;
        /// <summary>
        /// Nodes are held last to first, as the name states.
        /// </summary>
        public readonly Collection<PathNode> ReversedPath = new Collection<PathNode>(kExpectedWaypointCount);
        public bool ForcePathToWaypointValidation;
        public bool WaypointCrossed;

        public bool UseFallback;
        public Vector2 FallbackDestination;
    }
}
