namespace Carbon.Simulation
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Carbon.Core.Entities;
    using Carbon.Core.Map;
    using Carbon.Core.Pathfinding;
    using Carbon.Core.Grid;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Picks the pathfinding grid layer for a map, entity or blueprint and finds reachable move
    /// targets.
    /// </summary>
    public static class PathfindingSimHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingGridLayer GetPathfindingGridLayer(RTSGameMap rtsGameMap, PathfindingType type)
        {
            PathfindingDataLayer layer = rtsGameMap.Pathability;

            return layer.GetGridLayer(type);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingGridLayer GetPathfindingGridLayer(Entity<Sim> entity, RTSGameMap rtsGameMap)
        {
            PathfindingDataLayer pathfindingData = rtsGameMap.Pathability;

            // This overload goes by the map's pathability; the one below takes the layer given.
            PathfindingType pathfindingType = GetPathfindingType(entity);

            return pathfindingData.GetGridLayer(pathfindingType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingGridLayer GetPathfindingGridLayer(Entity<Sim> entity, PathfindingDataLayer pathfindingData)
        {
            PathfindingType pathfindingType = GetPathfindingType(entity);

            return pathfindingData.GetGridLayer(pathfindingType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingGridLayer GetPathfindingGridLayer(EntityBlueprint ebp, PathfindingDataLayer pathfindingData)
        {
            PathfindingType pathfindingType = GetPathfindingType(ebp);

            return pathfindingData.GetGridLayer(pathfindingType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingType GetPathfindingType(Entity<Sim> entity)
        {
            // An entity that moves in three dimensions flies.
            if (entity.HasComponent<Mover3DComponent>())
            {
                return PathfindingType.Fly;
            }

            // Other entities fall back to their blueprint.
            var initialization = entity.GetComponent<EntityInitializationComponent<Sim>>();
            return initialization != null ? GetPathfindingType(initialization.Blueprint) : PathfindingType.Walk;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingType GetPathfindingType(EntityBlueprint ebp)
        {
            bool fly = false;
            bool walk = false;

            MoverAttributes mover = ebp?.GetElement<MoverAttributes>();

            // Exactly one of fly and walk is set here, so the None return below is reached only if
            // this branching changes.
            if (mover != null && mover.MoverType == Dimensions.ThreeDimensional)
            {
                fly = true;
            }
            else
            {
                walk = true;
            }

            if (fly && !walk)
            {
                return PathfindingType.Fly;
            }

            if (!fly && walk)
            {
                return PathfindingType.Walk;
            }
            return PathfindingType.None;
        }

        /// <summary>
        /// The target itself when its cell can be stood on; otherwise the centre of the nearest
        /// cell where a circle of the move radius touches no blocked cell (the target itself when
        /// there is none).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 GetClosestValidMoveTargetLocation(Vector2 targetPosition, Real moveRadius, PathfindingGridLayer pathfindingGridLayer, GridRect mGridRect)
        {
            Vector2 newTarget = targetPosition;

            GridCellID targetCell = mGridRect.GetCellIDForVector(mGridRect.GetPointInLocalSpace(targetPosition));

            // With no radius a target on a free cell is returned as it is.
            if (moveRadius == 0 && !pathfindingGridLayer.IsBlocked(targetCell))
            {
                return newTarget;
            }

            Vector2 closestValidTarget = newTarget;

            // The nearest cell that fits the radius wins, and the target itself is kept if none
            // is found.
            GridCellID validCell = pathfindingGridLayer.FindClosestNonBlockedCell(mGridRect, targetCell, moveRadius);
            if (validCell != GridCellID.None && validCell != targetCell)
            {
                closestValidTarget = mGridRect.GetCellCenterPosition(validCell);
            }

            return closestValidTarget;
        }
    }
}
