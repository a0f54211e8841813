#region ========================================================================================================================================================================================

using Q64 = Carbon.Core.Numerics.Q64;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Geometry;
using Carbon.Core.Pathfinding;
using Carbon.Simulation.Data;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    /// <summary>
    /// Drives each mover's pathing state machine, then steers it toward the current waypoint.
    /// </summary>
    public static class VGPathFinder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessPathFinding(VGPathFindScratchpad scratchPad, 
                                              Entity<Sim> moverEntity,
                                              PathfindingGridLayer pathfindLayer,
                                              VGGapLayer gapLayer,
                                              PathfindRaycaster raycaster)
        {
            var motionComponent = moverEntity.ReadComponentRef<MotionComponent>();
            var destinationComponent = moverEntity.ReadComponentRef<MoveDestination>();
            var pathComponent = moverEntity.ReadComponentRef<PathComponent>();
            Debug.Assert(motionComponent != null);
            Debug.Assert(destinationComponent != null);
            Debug.Assert(pathComponent != null);

            Debug.Assert(motionComponent.Type != MotionType.Static);

            var currentPosition = motionComponent.Position.xy;
            var pathingRadius = GetPathfindingRadius(moverEntity);
            var enableWarnings = Game.Settings.Datalogger.IsDebugPathingEnabled;

            #region Peform Pathfinding
            {
                // Use the intended destination (if the moverEntity squirrel has a direction, then would this be its intended destination?)
                var intendedDestination = pathComponent.LastFrameIntendedDestination;
                // Frame stamp used when applying a fresh path and when recording validation.
                var currentActiveFrame = SimTimeline.ToFrame();
                var status = pathComponent.Status;
                
                switch (status)
                {
                    // Unreachable does nothing, so the mover keeps its last destination until
                    // something else changes the status.
                    case PathfindingStatus.Unreachable:
                    {
                        if (enableWarnings)
                            Log.Warning($"PathStatus returned {PathfindingStatus.Unreachable}, we are not sure when this is used right now. Entity:{moverEntity.DisplayName}.");
                        break;
                    }
                    // Rebuilds the path from scratch. A start and end in the same cell needs no
                    // search and completes at once.
                    case PathfindingStatus.Invalid:
                    {
                        Debug.Assert(gapLayer != null, nameof(gapLayer) + " != null");
                        scratchPad.Reset(moverEntity, pathfindLayer, intendedDestination);
                        scratchPad.GenerateValidPath(gapLayer);
                        scratchPad.ApplyValidPath(pathComponent, motionComponent.Position.zx, currentActiveFrame);
                        pathComponent.Status = scratchPad.IsToAndFromInSameCell ? PathfindingStatus.Complete : PathfindingStatus.Pathfinding;
                        // -1 makes the waypoint stage search for the nearest path node before
                        // steering.
                        pathComponent.PathPool.CurrentPathIndex = -1;
                        break;
                    }
                    case PathfindingStatus.Pathfinding:
                    {
                        var success = scratchPad.ContinuePathfind(pathComponent);
                        if (success) pathComponent.Status = PathfindingStatus.Complete;
                        // A search finishing this frame falls through to validation, so the mover
                        // steers without waiting a frame.
                        if (success) goto case PathfindingStatus.Complete;
                        break;
                    }
                    case PathfindingStatus.Complete:
                    {
                        // A complete path stays valid only while its end lies in the logical
                        // destination cell and within the base pathing radius of the intended
                        // destination.
                        if (CurrentPathIsValid(pathComponent, intendedDestination, scratchPad.LogicalDestinationCell))
                        {
                            Debug.Assert(!pathComponent.PathPool.IsEmpty);
                            pathComponent.PathLogicalFrame = SimTimeline.ToFrame(); // We are renewing this path now, it is valid.
                            break;
                        }

                        pathComponent.Status = PathfindingStatus.Invalid;
                        // An invalid path is replanned in this same frame. This can only follow a
                        // Complete check, so it cannot loop.
                        goto case PathfindingStatus.Invalid;
                    }
                    default: throw ExceptionUtil.Unknown(status);
                }

                // status is the value read before the switch, so this warning covers a path that
                // was complete on entry but holds no nodes.
                if (pathComponent.PathPool.IsEmpty && status == PathfindingStatus.Complete)
                {
                    if (enableWarnings)
                    {
                        Log.Warning($"When pathfinding moving squirrel, a path was generated but it contained no nodes." +
                                   $" Check the scratchpad to see to and from coordinate. To:{scratchPad.LastOpenCell.ToString()}" +
                                   $" From:{(scratchPad.FirstOpenCell == null ? "Null" : scratchPad.FirstOpenCell.ToString())}" +
                                   $" Error contained in Entity: {moverEntity.ID}.");
                    }
                    return;
                }
                // Still searching, or unreachable: no waypoint steering this frame.
                if (pathComponent.Status != PathfindingStatus.Complete) return;

                Debug.Assert(!pathComponent.PathPool.IsEmpty);
            }
            #endregion

            #region Perform Waypointing and provide Gameplay Feedback (movement intent etc)
            {
                Debug.Assert(pathComponent.Status == PathfindingStatus.Complete);
                Debug.Assert(!pathComponent.PathPool.IsEmpty);

                // Check if the currentpathpool is valid:
                if (pathComponent.PathPool.CurrentPathIndex == -1)
                    pathComponent.PathPool.AttemptFindCurrentPathIndex(currentPosition, pathingRadius, enableWarnings);

                // Do the first waypoint navigation - this can be deferred to a different process.
                UpkeepWaypoint(currentPosition, pathingRadius, pathComponent, raycaster);

                /////////////// Gameplay Usage: Step 4b: [Every Frame] Calculate pathing to nearest connecting waypoints (determine the inputVector for steering)
                SetWaypointMovement(destinationComponent, currentPosition, true);
            }
            #endregion
        }

        /// <summary>
        /// Casts from the current waypoint's approach point toward the next one. The context
        /// decides whether units, grid blocking or both count as obstacles.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsPathToWaypointClear(PathComponent pathComponent, PathfindRaycaster raycaster, Vector2 currentPosition, Real pathingRadius)
        {
            if (pathComponent.PathPool.CurrentPathIndex == -1) return false;

            var directionVector = GetNextWaypointPosition(currentPosition, pathingRadius, pathComponent)
                                  - GetMoveToPosition(currentPosition, pathingRadius, pathComponent.PathPool.CurrentPath[pathComponent.PathPool.CurrentPathIndex]);

            var rayStartPosition = GetMoveToPosition(currentPosition, pathingRadius, pathComponent.PathPool.CurrentPath[pathComponent.PathPool.CurrentPathIndex]);

            var kRay = new Ray(rayStartPosition, directionVector);
            raycaster.Cast(kRay);

            bool clearPath = false;

            switch (pathComponent.PathableContext)
            {
                case PathableContext.UnitsAndSand:
                    clearPath = !(raycaster.NonPassableUnit || raycaster.NonPassableGrid);
                    break;
                case PathableContext.UnitsAndSquirrels:
                    clearPath = !raycaster.NonPassableUnit;
                    break;
                case PathableContext.SquirrelsAndSand:
                case PathableContext.Squirrels:
                    clearPath = !raycaster.NonPassableGrid;
                    break;
            }
            return clearPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetWaypointMovement(MoveDestination destinationComponent, Vector2 waypoint, bool setAsDirection)
        {
            if (setAsDirection)
            {
                destinationComponent.Direction = waypoint;
                destinationComponent.Type = MoveDestinationType.Direction;
            }
            else
            {
                destinationComponent.Position = waypoint;
                destinationComponent.Type = MoveDestinationType.Position;
            }
            destinationComponent.TargetEntity = Entity<Sim>.EmptyID;
        }

        /// <summary>
        /// Records the check frame and counts consecutive failures. The asserts require at most one
        /// check per frame and a failure count within the allowed limit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CurrentPathIsValid(PathComponent pathComponent, Vector2 intendedDestination, GridRect gridRect)
        {
            // Default to false (for some error handling)
            bool isValid = false;

            Debug.Assert(pathComponent.LastFrameCheckedCurrentPathIsValid != SimTimeline.ToFrame());
            Debug.Assert(pathComponent.ConsecutiveCheckFails <= Locomotion.kConsecutivePathInvalidFailsAllowed);

            pathComponent.LastFrameCheckedCurrentPathIsValid = SimTimeline.ToFrame();

            var currentPathPool = pathComponent.PathPool;
            if (!currentPathPool.IsEmpty)
            {
                bool inCell = gridRect.Contains(currentPathPool.Last.Position);
                // Distance is compared unsquared against kBaseYPathingRadius.
                bool lastPositionWithinTolerance = ((Real)(currentPathPool.Last.Position - intendedDestination).SqrMagnitude).Sqrt() < Locomotion.kBaseYPathingRadius;

                isValid = inCell && lastPositionWithinTolerance;
            }

            pathComponent.ConsecutiveCheckFails = isValid ? 0 : pathComponent.ConsecutiveCheckFails + 1;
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
            var normalizedDirection = diff * (Real.OneTenth / diff.SqrMagnitude.Sqrt());
            Vector2 moveToPosition = new Vector2(currentPathNode.Position.X - normalizedDirection.X * radius,
                                                 currentPathNode.Position.Y - normalizedDirection.Y * radius);

            return moveToPosition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 GetDirectionToWaypoint(Vector2 currentPosition, Real radius, PathComponent pathComponent)
        {
            Debug.Assert(!pathComponent.PathPool.IsEmpty);
            
            // The path must be non-empty and CurrentPathIndex must be valid before this is called.
            var currentPathNode = pathComponent.PathPool.CurrentPath![pathComponent.PathPool.CurrentPathIndex];

            // if we are not assigned to a gap yet, just move to the path node.
            if (!currentPathNode.HasGapIndex) return GetMoveToPosition(currentPosition, radius, currentPathNode);

            // Move to the gap node (moves in the direction of the vector pointed out by the gapNode)
            Debug.Assert(pathComponent.VGGapLayer != null);
            return currentPathNode.GetVGGapWaypointPosition(pathComponent.VGGapLayer, currentPathNode, currentPosition, radius);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Vector2 GetNextWaypointPosition(Vector2 currentPosition, Real pathingRadius, PathComponent pathComponent)
        {
            // Refreshes the index first. Past the last node it falls back to the final node, so
            // the end of the path never reads past the array.
            pathComponent.PathPool.AttemptFindCurrentPathIndex(currentPosition, pathingRadius);
            return GetMoveToPosition(currentPosition,
                                     pathingRadius,
                                     pathComponent.PathPool.CurrentPathIndex + 1 < pathComponent.PathPool.CurrentPath.Length
                                         ? pathComponent.PathPool.CurrentPath[pathComponent.PathPool.CurrentPathIndex + 1]
                                         : pathComponent.PathPool.CurrentPath[pathComponent.PathPool.CurrentPath.Length - 1]);
        }

        /// <summary>
        /// Visual radius, floored at kBaseYPathingRadius, plus a mover offset that is never below
        /// kMinimumPathingRadiusOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real GetPathfindingRadius(Entity<Sim> mover)
        {
            var visualComponent = mover.ReadComponentRef<ReferencedVisualComponent>();
            Debug.Assert(visualComponent != null, mover.DisplayName);
            
            Real pathingRadiusOffset = Locomotion.kMinimumPathingRadiusOffset;
            if (mover.HasMover)
            {
                var moverComponent = mover.ReadComponentRef<MoverComponent>();
                Debug.Assert(moverComponent != null, mover.DisplayName);
                pathingRadiusOffset = moverComponent.PathingRadiusOffset.Max(pathingRadiusOffset);
            }

            return visualComponent.Radius.Max(Locomotion.kBaseYPathingRadius) + pathingRadiusOffset;
        }

        /// <summary>
        /// Advances to the next node when the mover's side of the gap changes, or when the ray to
        /// the next waypoint stays blocked too many ticks in a row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpkeepWaypoint(Vector2 currentPosition, Real pathingRadius, PathComponent pathComponent, PathfindRaycaster raycaster)
        {
            #region Waypoint perpetuation
            if (pathComponent.PathPool.CurrentPathIndex == -1) return;

            var desiredWaypointOrientation = GetOrientation((Vector2)pathComponent.PathPool.CurrentPath[pathComponent.PathPool.CurrentPathIndex].Position, currentPosition);
            Debug.Assert(pathComponent.VGGapLayer != null);
            var previousWaypointOrientation = pathComponent.PathPool.CurrentPath[pathComponent.PathPool.CurrentPathIndex].GetVGGapWaypointOrientation(pathComponent.VGGapLayer, currentPosition);

            var clearPathTo = IsPathToWaypointClear(pathComponent, raycaster, currentPosition, pathingRadius);
            // A clear ray resets the stuck counter, so only consecutive blocked ticks count.
            if (!clearPathTo) pathComponent.TicksSinceWaypointUpdate++;
            else pathComponent.TicksSinceWaypointUpdate = 0;
                
            // An Invalid previous orientation never triggers an advance on its own.
            var shouldAddToNextWaypointDueToOrientation =    previousWaypointOrientation != BoundaryOrientation.Invalid 
                                                          && (desiredWaypointOrientation == BoundaryOrientation.Invalid || desiredWaypointOrientation != previousWaypointOrientation);
            var isStuckTargetingPosition = pathComponent.TicksSinceWaypointUpdate > Locomotion.kNumTicksAllowedStuckWaypointFinding;
            var shouldUpdateWaypoint = (shouldAddToNextWaypointDueToOrientation || isStuckTargetingPosition);
            
            if (shouldUpdateWaypoint)
            {
                UpdateCurrentWaypoint(currentPosition, pathComponent);
            }

            #endregion
        }
        
        /// <summary>
        /// Compass side of toVector relative to fromVector, by the dominant axis. Under 0.01 it
        /// counts as on the point (kO), and ties go to N/S.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BoundaryOrientation GetOrientation(Vector2 fromVector, Vector2 toVector)
        {
            Vector2 diff = toVector - fromVector;
            BoundaryOrientation relativeOrientation = BoundaryOrientation.Invalid;

            if (((Real)diff.SqrMagnitude).Sqrt() < Real.Rcp100)
                relativeOrientation = BoundaryOrientation.kO;
            else if (Real.Abs(diff.X) > Real.Abs(diff.Y)) //The x direction is longer
                relativeOrientation = diff.X > Real.Zero ? BoundaryOrientation.kE : BoundaryOrientation.kW;
            else
                relativeOrientation = diff.Y > Real.Zero ? BoundaryOrientation.kN : BoundaryOrientation.kS;

            return relativeOrientation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateCurrentWaypoint(Vector2 currentPosition, PathComponent pathComponent)
        {
            // Re-locates the mover first, so the increment starts from its actual nearest node.
            pathComponent.PathPool.AttemptFindCurrentPathIndex(currentPosition);
            if (pathComponent.PathPool.CurrentPathIndex == -1) return;

            //Increment to the next node index
            ++pathComponent.PathPool.CurrentPathIndex;
            // The index is clamped to the final node, so a mover at the end keeps targeting it.
            if (pathComponent.PathPool.CurrentPathIndex >= pathComponent.PathPool.CurrentPath.Length)
                pathComponent.PathPool.CurrentPathIndex = pathComponent.PathPool.CurrentPath.Length - 1;

            pathComponent.TicksSinceWaypointUpdate = 0;
        }
    }
}
