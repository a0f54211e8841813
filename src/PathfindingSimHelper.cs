namespace Carbon.Simulation
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Carbon.Core.Entities;
    using Carbon.Core.Map;
    using Carbon.Core.Pathfinding;
    using Carbon.Core.Grid;
    using Carbon.Core.Datastructure;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Core.Maths;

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

            // This overload asks the entity's pathfinding controller, unlike the one below, which
            // goes by tags.
            PathfindingType pathfindingType = entity.Controller.Get<PathfindableController>().CalculatePathfindingType();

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
            //Challenge, we need to take into account allowed positions from Placement types first, so these will rule
            HashSet<string> baseTags = entity.Controller.Get<TaggableController>().GetBaseTags();

            if (baseTags.Contains(BuildingTags.Gate))
            {
                return PathfindingType.Gate;
            }

            if (baseTags.Contains(BuildingTags.Wall))
            {
                return PathfindingType.Wall;
            }

            // Entities that are neither gate nor wall fall back to their blueprint's tags.
            return GetPathfindingType(entity.Blueprint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathfindingType GetPathfindingType(EntityBlueprint ebp)
        {
            bool fly = false;
            bool walk = false;

            // Same order as the entity overload: Gate wins over Wall, and both win over Air.
            HashSet<string> baseTags = ebp.GetElement<TaggableElement>().GetBaseTags();

            if (baseTags.Contains(BuildingTags.Gate))
            {
                return PathfindingType.Gate;
            }

            if (baseTags.Contains(BuildingTags.Wall))
            {
                return PathfindingType.Wall;
            }

            // Exactly one of fly and walk is set here, so the None return below is reached only if
            // this branching changes.
            if (baseTags.Contains(UnitTags.Air))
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 GetClosestValidMoveTargetLocation(Vector2 targetPosition, Real moveRadius, PathfindingGridLayer pathfindingGridLayer, GridRect mGridRect)
        {
            // targetPosition is in grid coordinates and is turned into world space before any
            // distance is measured.
            Vector2 newTarget = pathfindingGridLayer.GridToWorld(targetPosition);

            // With no radius the converted target is returned without checking whether it can be
            // stood on.
            if (moveRadius == 0)
            {
                return newTarget;
            }

            // The radius is first shrunk by one hundredth of the rectangle width, for example 5 -
            // 200/100 = 3; if that gives no rectangle, the full radius is used.
            GridRect validTargetsGridRect = pathfindingGridLayer.GetClampedRectangle(mGridRect, moveRadius - mGridRect.mSize.x / 100);

            if (validTargetsGridRect == null)
            {
                validTargetsGridRect = pathfindingGridLayer.GetClampedRectangle(mGridRect, moveRadius);
            }
            Vector2 closestValidTarget = newTarget;

            // Cells count only when their stand-on walk penalty is exactly 1; the nearest such
            // cell by squared distance wins, and the target itself is kept if none is found.
            foreach (Vector2Int g in validTargetsGridRect)
            {
                if (pathfindingGridLayer.StandOnWalkPenalty.GetCellValueUnchecked(g) == 1)
                {
                    Vector2 validTarget = pathfindingGridLayer.GridToWorld(g);
                    if (Vector2.SqrDistance(newTarget, closestValidTarget) > Vector2.SqrDistance(newTarget, validTarget))
                    {
                        closestValidTarget = validTarget;
                    }
                }
            }

            return closestValidTarget;
        }
    }
}
