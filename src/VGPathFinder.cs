#region ========================================================================================================================================================================================

using Q64 = Carbon.Core.Numerics.Q64;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Log;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Simulation.Data;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    /// <summary>
    /// Where a mover's path stands: being built, found, or not to be had.
    /// </summary>
    public enum PathfindingStatus
    {
        Unreachable,
        Invalid,
        Pathfinding,
        Complete
    }

    /// <summary>
    /// Drives each mover's pathing state machine, then steers it toward the current waypoint.
    /// </summary>
    public static class VGPathFinder
    {
        /// <summary>
        /// A path stays valid while it ends this near to the intended destination.
        /// </summary>
        private static readonly Real kBaseYPathingRadius = Real.Half;
        private static readonly Real kMinimumPathingRadiusOffset = Real.Zero;
        private const int kConsecutivePathInvalidFailsAllowed = 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessPathFinding(VGPathFindScratchpad scratchPad, 
                                              Entity<Sim> moverEntity,
                                              PathfindingGridLayer pathfindLayer,
                                              VGGapLayer gapLayer,
                                              PathfindRaycaster raycaster)
        {
            var motionComponent = moverEntity.GetComponent<PositionComponent>();
            var destinationComponent = moverEntity.GetComponent<MoveDestination>();
            var pathComponent = moverEntity.GetComponent<PathComponent>();
            Debug.Assert(motionComponent != null);
            Debug.Assert(destinationComponent != null);
            Debug.Assert(pathComponent != null);

            var currentPosition = motionComponent.Position2;
            var pathingRadius = GetPathfindingRadius(moverEntity);
            var enableWarnings = false;

            #region Peform Pathfinding
            {
                // Use the intended destination
                var intendedDestination = destinationComponent.TerminalPosition2;
                var status = GetStatus(pathComponent);
                
                switch (status)
                {
                    // Unreachable does nothing, so the mover keeps no path until something else
                    // changes the destination.
                    case PathfindingStatus.Unreachable:
                    {
                        if (enableWarnings)
                            Log.Warning($"PathStatus returned {PathfindingStatus.Unreachable}. Entity:{moverEntity}.");
                        break;
                    }
                    // Rebuilds the path from scratch. A start and end in the same cell needs no
                    // search and completes at once.
                    case PathfindingStatus.Invalid:
                    {
                        scratchPad.Reset(moverEntity, pathfindLayer, currentPosition, intendedDestination);
                        scratchPad.GenerateValidPath(gapLayer);
                        scratchPad.ApplyValidPath(pathComponent);
                        pathComponent.ForcePathToWaypointValidation = false;
                        status = scratchPad.IsToAndFromInSameCell ? PathfindingStatus.Complete : PathfindingStatus.Pathfinding;
                        if (status == PathfindingStatus.Pathfinding) goto case PathfindingStatus.Pathfinding;
                        break;
                    }
                    case PathfindingStatus.Pathfinding:
                    {
                        var success = scratchPad.ContinuePathfind(pathComponent);
                        // A search finishing this frame goes on to waypointing, so the mover
                        // steers without waiting a frame.
                        if (success) status = PathfindingStatus.Complete;
                        else status = PathfindingStatus.Unreachable;
                        break;
                    }
                    case PathfindingStatus.Complete:
                    {
                        // A complete path stays valid only while its end lies within the base
                        // pathing radius of the intended destination.
                        if (CurrentPathIsValid(pathComponent, intendedDestination, pathfindLayer.GridRect))
                        {
                            break;
                        }

                        pathComponent.ForcePathToWaypointValidation = true;
                        // An invalid path is replanned in this same frame. This can only follow a
                        // Complete check, so it cannot loop.
                        goto case PathfindingStatus.Invalid;
                    }
                }

                // Still searching, or unreachable: no waypoint steering this frame.
                if (status != PathfindingStatus.Complete) return;

                Debug.Assert(pathComponent.ReversedPath.Count > 0);
            }
            #endregion

            #region Perform Waypointing and provide Gameplay Feedback (movement intent etc)
            {
                // Skips the waypoints that the mover can go past in a straight line.
                UpkeepWaypoint(currentPosition, pathingRadius, pathComponent, raycaster);

                // Calculate pathing to the current waypoint (the point the mover steers to).
                SetWaypointMovement(destinationComponent, GetDirectionToWaypoint(currentPosition, pathingRadius, pathComponent), false);
            }
            #endregion
        }

        /// <summary>
        /// Invalid while the path must be (re)built, Complete while it holds waypoints, and
        /// Unreachable when its last search found none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingStatus GetStatus(PathComponent pathComponent)
        {
            if (pathComponent.ForcePathToWaypointValidation) return PathfindingStatus.Invalid;
            return pathComponent.ReversedPath.Count > 0 ? PathfindingStatus.Complete : PathfindingStatus.Unreachable;
        }

        /// <summary>
        /// Casts from the mover toward the waypoint after the current one; clear when it crosses
        /// no blocked cell.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsPathToWaypointClear(PathComponent pathComponent, PathfindRaycaster raycaster, Vector2 currentPosition, Real pathingRadius)
        {
            if (pathComponent.ReversedPath.Count < 2) return false;

            var rayStartPosition = currentPosition;
            var rayEndPosition = GetNextWaypointPosition(currentPosition, pathingRadius, pathComponent);

            raycaster.Cast(rayStartPosition, rayEndPosition);

            bool clearPath = !raycaster.NonPassableGrid;
            return clearPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetWaypointMovement(MoveDestination destinationComponent, Vector2 waypoint, bool setAsDirection)
        {
            destinationComponent.InterimPosition2 = waypoint;
            destinationComponent.TreatInterimAsDirection = setAsDirection;
        }

        /// <summary>
        /// Counts consecutive failures. A path is valid while it holds waypoints and its end lies
        /// on the grid within the base pathing radius of the intended destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CurrentPathIsValid(PathComponent pathComponent, Vector2 intendedDestination, GridRect gridRect)
        {
            // Default to false (for some error handling)
            bool isValid = false;

            var currentPathPool = pathComponent.ReversedPath;
            if (!currentPathPool.IsEmpty)
            {
                var last = currentPathPool[0];
                bool inCell = gridRect.Contains(last.Position);
                // Distance is compared unsquared against kBaseYPathingRadius.
                bool lastPositionWithinTolerance = (last.Position - intendedDestination).Magnitude < kBaseYPathingRadius;

                isValid = inCell && lastPositionWithinTolerance;
            }

            return isValid;
        }

        /// <summary>
        /// Returns a point radius short of the node along the approach line. Within radius it
        /// returns the node itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 GetMoveToPosition(Vector2 currentPosition, Real radius, PathNode currentPathNode)
        {
            // Note that this doesn't take into account the movementspeed or tick rate (when calculating target position.

            Vector2 diff = currentPathNode.Position - currentPosition;
            Real diffSqrMagnitude = diff.SqrMagnitude;

            // already at target, return
            if (diffSqrMagnitude == Real.Zero) return currentPosition;

            // check if we are extremely close to the target position, move there and return
            if (diffSqrMagnitude <= radius * radius) return currentPathNode.Position;

            // Default case - move towards target as normal
            var normalizedDirection = diff.Normalized;
            Vector2 moveToPosition = new Vector2(currentPathNode.Position.X - normalizedDirection.X * radius,
                                                 currentPathNode.Position.Y - normalizedDirection.Y * radius);

            return moveToPosition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 GetDirectionToWaypoint(Vector2 currentPosition, Real radius, PathComponent pathComponent)
        {
            Debug.Assert(!pathComponent.ReversedPath.IsEmpty);
            
            // The path must be non-empty before this is called.
            var currentPathNode = pathComponent.ReversedPath[pathComponent.ReversedPath.Count - 1];

            return GetMoveToPosition(currentPosition, Real.Zero, currentPathNode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 GetNextWaypointPosition(Vector2 currentPosition, Real pathingRadius, PathComponent pathComponent)
        {
            // Past the last node it falls back to the final node, so the end of the path never
            // reads past the array.
            var path = pathComponent.ReversedPath;
            return GetMoveToPosition(currentPosition,
                                     Real.Zero,
                                     path.Count >= 2
                                         ? path[path.Count - 2]
                                         : path[0]);
        }

        /// <summary>
        /// The mover's shape radius, floored at zero, plus an offset that is never below
        /// kMinimumPathingRadiusOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real GetPathfindingRadius(Entity<Sim> mover)
        {
            Real pathingRadiusOffset = kMinimumPathingRadiusOffset;

            return Real.Max(MoverHelper.GetRadius(mover), Real.Zero) + pathingRadiusOffset;
        }

        /// <summary>
        /// Advances past the current waypoint while the ray to the next one is clear, so the mover
        /// goes straight wherever the grid lets it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpkeepWaypoint(Vector2 currentPosition, Real pathingRadius, PathComponent pathComponent, PathfindRaycaster raycaster)
        {
            #region Waypoint perpetuation
            while (IsPathToWaypointClear(pathComponent, raycaster, currentPosition, pathingRadius))
            {
                UpdateCurrentWaypoint(currentPosition, pathComponent);
            }
            #endregion
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateCurrentWaypoint(Vector2 currentPosition, PathComponent pathComponent)
        {
            if (pathComponent.ReversedPath.Count < 2) return;

            //Increment to the next node index; the final node always stays.
            pathComponent.ReversedPath.RemoveLast();

            pathComponent.WaypointCrossed = true;
        }
    }

    /// <summary>
    /// The working state of one path search: the cells it goes between and the path it found.
    /// One scratchpad serves every mover in turn.
    /// </summary>
    public sealed class VGPathFindScratchpad
    {
        private readonly Collection<PathNode> mFoundPath = new Collection<PathNode>();
        private PathfindingGridLayer mLayer;
        private Vector2 mFrom;
        private Vector2 mTo;
        private bool mFound;

        public GridCellID FirstOpenCell { get; private set; }
        public GridCellID LastOpenCell { get; private set; }

        public bool IsToAndFromInSameCell => FirstOpenCell == LastOpenCell;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset(Entity<Sim> moverEntity, PathfindingGridLayer layer, Vector2 from, Vector2 to)
        {
            mLayer = layer;
            mFrom = from;
            mTo = to;
            mFound = false;
            mFoundPath.Clear();
            FirstOpenCell = layer.GridRect.GetCellID(from);
            LastOpenCell = layer.GridRect.GetCellID(to);
        }

        /// <summary>
        /// Searches the grid from the mover's cell to the destination's; in one cell the path is
        /// the destination alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateValidPath(VGGapLayer gapLayer)
        {
            if (IsToAndFromInSameCell)
            {
                mFound = !mLayer.IsBlocked(LastOpenCell);
                return;
            }

            mFound = mLayer.FindPath(FirstOpenCell, LastOpenCell, mFoundPath).Found;
        }

        /// <summary>
        /// Writes the path found into the path component, last waypoint first: the destination
        /// itself ends it in place of its cell's centre, and the mover's own cell is left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyValidPath(PathComponent pathComponent)
        {
            pathComponent.ReversedPath.Clear();
            pathComponent.PathDestination = mTo;
            pathComponent.UseFallback = false;
            if (!mFound)
            {
                return;
            }

            pathComponent.ReversedPath.Add(new PathNode(mTo));
            for (int i = mFoundPath.Count - 2; i >= 1; --i)
            {
                pathComponent.ReversedPath.Add(mFoundPath[i]);
            }
        }

        /// <summary>
        /// The search runs to its end in GenerateValidPath, so it is done once a path was found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContinuePathfind(PathComponent pathComponent)
        {
            return pathComponent.ReversedPath.Count > 0;
        }
    }
}
