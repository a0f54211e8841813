/*
 * Picks construction sites for an AI commander. A power-grid building goes at the starting
 * location when the commander has no power source yet; otherwise it is tried around each power
 * source at its connection range, in six directions 60 degrees apart, rejecting spots whose
 * footprint circle crosses a line from that source to a nearby entity. Those lines live in one
 * shared static list that GetBuildingBuildTarget fills and OverlapsWorkerLines reads, so the fill
 * must come first. Two more helpers find a build spot at an anchor source and count production
 * buildings able to produce an ability.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Math;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Log;
using Carbon.Core.Map;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class AIInfrastructureHelper
    {
        /// <summary>
        /// Shared by every call; cleared before each power source is scanned and again before
        /// returning None, so its contents only describe the source in progress.
        /// </summary>
        private static readonly Collection<Segment2> sSegmentStratchpad = new Collection<Segment2>();
        /// <summary>
        /// Subtracted from the connection range when querying nearby entities, shrinking the query
        /// radius by one unit.
        /// </summary>
        private static readonly Real                 sWorkerLinesPadding = Real.One;
        /// <summary>
        /// Step between tested directions: 360 / 60 gives six candidates per power source, at 0,
        /// 60, 120, 180, 240 and 300 degrees plus the angle offset.
        /// </summary>
        private const int                            kAngleIncrementInDegree = 60;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<Sim> GetBuildingBuildTarget(Entity<Sim> commander, Tag powerGridSourceTag, EntityBlueprint blueprint, RTSGameMap rtsGameMap, Real angleOffset, EntityTrackerReporter entityTrackerReporter)
        {
            Vector2Int buildPosition;
            TileManager tileManager = rtsGameMap.TileManager;
            //No existing power grid
            EnterpriseManager enterpriseManager = commander.GetEnterpriseManager();
            int count = enterpriseManager.GetEntitiesByTag(powerGridSourceTag.ID).Count;
            // With no power source only the commander's starting location is tried, and None is
            // returned if it is not buildable there.
            if (count == 0)
            {
                if (tileManager.IsValidPositionToBuild(commander.GetStartingLocation(), blueprint.BuildingInfo.FootprintRectOffset, blueprint.BuildingInfo.FootprintRect.Size,Vector2Int.Zero, out buildPosition))
                {
                    return Target<Sim>.GetBuildPositionTarget(new Vector2(buildPosition.X, buildPosition.Y));
                }
                return Target<Sim>.None;
            }

            //For the angle offset
            angleOffset.FixedModulo(Real.TwoPI);

            //Stratchpad List.
            Collection<Segment2> sSegmentStratchpad = AIInfrastructureHelper.sSegmentStratchpad;
            sSegmentStratchpad.Clear();

            Vector2Int footprintRectOffset = blueprint.BuildingInfo.FootprintRectOffset;
            Vector2Int size = blueprint.BuildingInfo.FootprintRect.Size;
            //get the position of the powergrid to try to build to
            for (int powerSourceIndex = 0; powerSourceIndex < count; ++powerSourceIndex)
            {

                //update the AI's worker lines strach pad 
                sSegmentStratchpad.Clear();

                //get the entity and the position
                Entity<Sim> entity = enterpriseManager.GetEntitiesByTag(powerGridSourceTag.ID)[powerSourceIndex];
                var conn = entity.GetPowerSourceConnectableComponent();
                var position = entity.GetPositionComponent().Position;

                //get all the nearby buildings's worker lines
                QueryResult<Entity<Sim>> queryResult = entityTrackerReporter.QueryRangeMultipleTeams(entity.GetOwnerTeam(), position, conn.ConnectionRange - sWorkerLinesPadding, entityTrackerReporter.BuildingFootprintRadius);

                //store the worker lines
                for (int i = 0; i < queryResult.Count; ++i)
                {
                    Entity<Sim> entity2 = queryResult.Results[i];
                    // Keeps a line to every valid queried entity other than the source itself that
                    // is on another team or is visible to the source's team.
                    if (entity2.IsValid() && !(entity.ID == entity2.ID) && (!entity.IsSameTeam(entity2) || entity2.IsVisibleByTeam(entity.GetOwnerTeam())))
                    {
                        var position2 = entity2.GetPositionComponent().Position;
                        sSegmentStratchpad.Add(new Segment2(position, position2));

                    }
                }

                //Test the position with the angle offset
                for (int destinationAngle = 0; destinationAngle < 360; destinationAngle += AIInfrastructureHelper.kAngleIncrementInDegree)
                {
                    // For destinationAngle 60 and an offset of 0.5 radians, angle is about 1.047 +
                    // 0.5 = 1.547 radians; the candidate point lies ConnectionRange away from the
                    // source in that direction.
                    Real angle = Real.DegToRad * Real.FromInt(destinationAngle) + angleOffset;

                    // The overlap check and the returned target both use the build position this
                    // call outputs, not the requested point.
                    if (tileManager.IsValidPositionToBuild(position + conn.ConnectionRange * new Vector2(angle.Cos(), angle.Sin()), footprintRectOffset, size, Vector2Int.Zero, out buildPosition))
                    {
                        if (!OverlapsWorkerLines(buildPosition, blueprint.BuildingInfo.FootprintRectHalfDiagonal))
                        {
                            return Target<Sim>.GetBuildPositionTarget(new Vector2(buildPosition.X, buildPosition.Y));
                        }
                        // Only the first buildable direction is judged: if it crosses a line, the
                        // remaining directions of this source are skipped and the next power
                        // source is tried.
                        break;
                    }
                }
            }
            // Leaves the shared list empty when no site is found.
            sSegmentStratchpad.Clear();
            return Target<Sim>.None;
        }

        /// <summary>
        /// True when any stored segment intersects the circle of the given radius around the
        /// position; it only sees the segments of the power source currently being scanned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool OverlapsWorkerLines(Vector2 position, Real buildingRadius)
        {
            for (int i = 0; i < sSegmentStratchpad.Count; ++i)
            {
                if (sSegmentStratchpad[i].IntersectsCircle(position, buildingRadius, out Vector2 intersection0, out Vector2 intersection1))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first tagged source whose anchor point is buildable, naming that source in
        /// the target; None when no source qualifies or the commander has none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Target<Sim> GetAnchoredBuildTarget(Entity<Sim> commander, AIInfrastructureComponent buildComponent, Tag tag, EntityBlueprint blueprint, RTSGameMap rtsGameMap)
        {
            Vector2Int buildPosition;
            TileManager tileManager = rtsGameMap.TileManager;
            Collection<Entity<Sim>> entities = commander.GetEnterpriseManager().GetEntitiesByTag(tag.ID);
            for(int i = 0; i < entities.Count; ++i)
            {
                Entity<Sim> source = entities[i];
                if (tileManager.IsValidPositionToBuild(source.GetAnchorSourceComponent().GetAnchor(), blueprint.BuildingInfo.FootprintRectOffset,
                                                           blueprint.BuildingInfo.FootprintRect.Size, Vector2Int.Zero, out buildPosition))
                {
                    return Target<Sim>.GetAnchoredBuildPositionTarget(source.ID, new Vector2(buildPosition.X, buildPosition.Y));
                }
            }
            
            return Target<Sim>.None;
        }

        /// <summary>
        /// Counts production buildings, not queue slots: a tagged building counts once when it
        /// accepts production and lists the ability among its available abilities. With three
        /// tagged buildings where one refuses production and the other two list the ability, one of
        /// them twice, the result is 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetNumberOfAvailableProductionSlot(Entity<Sim> commander, Tag productionBuildingTag, AbilityAttributes abilityToProduce, EntityTrackerReporter entityTrackerReporter)
        {
            var productionBuildings = commander.GetEnterpriseManager().GetEntitiesByTag(productionBuildingTag.ID);
            int avaliableProdLines = 0;
            for (int i = 0; i < productionBuildings.Count; i++)
            {
                var production = productionBuildings[i];
                if (production.GetProductionComponent().CanBeProductionAccepted())
                {
                    var availableProdQueue = production.GetProducibleSourceComposite();

                    for (int k = 0; k < availableProdQueue.AvailableAbilities.Count; k++)
                    {
                        if(availableProdQueue.AvailableAbilities[k] == abilityToProduce)
                        {
                            avaliableProdLines++;
                            // The break keeps a building that lists the ability more than once
                            // from being counted again.
                            break;
                        }
                    }
                }
            }

            return avaliableProdLines;
        }
    }
}
