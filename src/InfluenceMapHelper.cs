/*
 * Provides static helpers that set up, blend and stamp influence maps, which are grid-aligned
 * stores of per-cell values. RealInfluenceMapHelper copies or eases Real values cell by cell from
 * one map into another by walking the source map's bounds. InfluenceMapHelper fills in a map's
 * scale and bounds from level data. It also finds the map an ability should write to: a
 * BoardDuelingContext ancestor first, then a team's map looked up by behaviour tag. It then
 * applies a per-cell modifier over an ability's circular or rectangular target areas. The three
 * int functions at the end are small per-cell functions that add or subtract one.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.IntMaths;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;
using Commander = Carbon.Simulation.Commander<Carbon.Simulation.Sim>;
using Fixed64 = Carbon.Core.Numerics.Q64.Real;
using Fixed64Vector2 = Carbon.Core.Numerics.Q64.Vector2;
using Numeric = Carbon.Core.Maths.Maths;
using Rotation = Carbon.Simulation.OrientationComponent;
using Team = Carbon.Simulation.Team<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    /// <summary>
    /// Both methods visit every cell of the source map's Bounds and skip cells the source holds no
    /// value for, so those destination cells keep whatever they held.
    /// </summary>
    public static class RealInfluenceMapHelper
    {
        /// <summary>
        /// Writes each source value scaled by t into the destination; a source value of 4 with t of
        /// 0.5 makes the destination cell 2. The destination's previous value is never read, so the
        /// result is the same whatever it held.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InterpolateTo(InfluenceMap<Real> from, InfluenceMap<Real> to, Real t)
        {
            IntRect bounds = from.Bounds;
            int width = bounds.Width;
            int height = bounds.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Grid cells are absolute, so the zero-based loop indices are shifted by the
                    // bounds origin P1.
                    var cell = new GridCellID(bounds.P1.X + x, bounds.P1.Y + y);
                    if (from.TryGetValue(cell, out Real value))
                    {
                        to.TrySetValue(cell, value * t);
                    }
                }
            }
        }

        /// <summary>
        /// Moves each destination value toward the matching source value by the fraction deltaTime
        /// / rate, capped at 1. It uses increaseRate when the source is higher and decreaseRate
        /// otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApproachAtRate(InfluenceMap<Real> from, InfluenceMap<Real> to, Real increaseRate, Real decreaseRate, Real deltaTime)
        {
            IntRect bounds = from.Bounds;
            int width = bounds.Width;
            int height = bounds.Height;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var cell = new GridCellID(bounds.P1.X + x, bounds.P1.Y + y);
                    if (from.TryGetValue(cell, out Real value))
                    {
                        if (to.TryGetValue(cell, out Real to_value))
                        {
                            // Equal values take decreaseRate, which has no effect because the
                            // difference is then zero.
                            Real use_rate = value > to_value ? increaseRate : decreaseRate;
                            // A rate no larger than deltaTime gives a fraction of 1, so the
                            // destination snaps to the source in a single step.
                            Real interpolate_value = Numeric.Min(Fixed64.FromInt(1), deltaTime / use_rate);

                            // Linear step from to_value toward value: with value 10, to_value 4,
                            // increaseRate 2 and deltaTime 0.5 the fraction is 0.25, and the cell
                            // becomes 0.25 * 6 + 4 = 5.5.
                            to.TrySetValue(cell, interpolate_value * (value - to_value) + to_value);
                        }
                        else
                        {
                            // A destination cell with no value yet takes the source value directly
                            // instead of easing toward it.
                            to.TrySetValue(cell, value);
                        }
                    }
                }
            }
        }
    }

    public static class InfluenceMapHelper
    {
        /// <summary>
        /// Sets a map's name, scale, cell size, offset, bounds and maximum value from level data.
        /// Scale is the integer ratio of level cell size to map cell size, for example 100 / 50 =
        /// 2; a map cell larger than a level cell gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitialiseInfluenceMap<T>(InfluenceMap<T> influenceMap, Name name, int influenceMapCellSize, IntRect levelPlayableArea, int levelCellSize, T initialMaxValue = default) where T : struct, System.IEquatable<T>
        {
            influenceMap.Name = name;
            influenceMap.Scale = levelCellSize / influenceMapCellSize;
            influenceMap.GridCellSize = influenceMapCellSize;

            // Counts whole level cells only: a playable width of 1050 with level cells of 100
            // gives 10 and drops the remainder.
            int num_cells_horizontal = levelPlayableArea.Width / levelCellSize;
            int num_cells_vertical = levelPlayableArea.Height / levelCellSize;

            influenceMap.PlayAreaOffset = levelPlayableArea.P1;
            // The bounds start at the playable area's P1 and span the level cell counts multiplied
            // by the influence map cell size, so 10 cells of size 50 make the map 500 units wide.
            influenceMap.MapBounds = new IntRect(
                levelPlayableArea.P1.X,
                levelPlayableArea.P1.Y,
                levelPlayableArea.P1.X + (num_cells_horizontal * influenceMapCellSize),
                levelPlayableArea.P1.Y + (num_cells_vertical * influenceMapCellSize));

            influenceMap.MaxValue = initialMaxValue;
        }

        /// <summary>
        /// Resolves the map an ability should write to. A BoardDuelingContext on any ancestor takes
        /// precedence and supplies the map for the ability's map type; the cast to
        /// InfluenceMap&lt;T&gt; throws if that map holds another value type. Otherwise the nearest
        /// Commander ancestor decides the team, and teamMap is queried once per behaviour tag in
        /// list order, with the first non-null map winning. Returns null when no ancestor
        /// qualifies, no positive team id is found, or no tag yields a map.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InfluenceMap<T> GetActiveInfluenceMapForAbility<T>(Entity<Sim> entity, AbilityAttributes abilityAttributes, TeamMap teamMap) where T : struct, System.IEquatable<T>
        {
            if (entity.EntityManager.TryGetFirstAncestorWith(entity, out BoardDuelingContext boardDuelingContext))
            {
                return (InfluenceMap<T>)boardDuelingContext.GetActiveMap(abilityAttributes.AbilityInfluenceMapType);
            }

            if (entity.EntityManager.TryGetFirstAncestorWith(entity, out Commander commander))
            {
                // The commander's own entity is fetched so that a Team component on it takes
                // priority over the id stored on the commander.
                Entity<Sim> commanderEntity = entity.EntityManager.GetEntity(commander.EntityID);

                // -1 marks no team, and only ids above zero lead to a lookup. A Team component
                // holding 0 still wins over commander.TeamId and ends the search.
                int team = -1;
                if (commanderEntity.TryGetComponent(out Team teamComponent))
                {
                    team = teamComponent.TeamID;
                }
                else if (commander.TeamId > 0)
                {
                    team = commander.TeamId;
                }

                if (team > 0)
                {
                    foreach (var behaviourTag in abilityAttributes.BehavioursTags)
                    {
                        InfluenceMap<T> result;
                        if ((result = teamMap.GetSpecificInfluenceMapOfTeam<T>(behaviourTag, abilityAttributes.AbilityInfluenceMapType, team)) != null)
                        {
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same dueling-context precedence as the overload above, but takes the team from
        /// a given entity instead of a commander ancestor. For each behaviour tag, the TeamMap
        /// component comes from the container entity that GetContainerForBehaviourTag returns, so
        /// different tags may resolve to different TeamMap instances. The team id is passed on
        /// whatever its value. A null teamEntity, or one without a Team component, yields null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InfluenceMap<T> GetActiveInfluenceMapForAbility<T>(Entity<Sim> entity, AbilityAttributes abilityAttributes, Entity<Sim> teamEntity) where T : struct, System.IEquatable<T>
        {

            InfluenceMap<T> result;

            if (entity.EntityManager.TryGetFirstAncestorWith(entity, out BoardDuelingContext boardDuelingContext))
            {
                return (InfluenceMap<T>)boardDuelingContext.GetActiveMap(abilityAttributes.AbilityInfluenceMapType);
            }

            if (teamEntity != null && teamEntity.TryGetComponent(out Team teamComponent))
            {
                foreach (var behaviourTag in abilityAttributes.BehavioursTags)
                {
                    Entity<Sim> teamMapContainer = TeamMap.GetContainerForBehaviourTag(teamEntity, behaviourTag);
                    if (teamMapContainer != null)
                    {
                        if (teamMapContainer.TryGetComponent(out TeamMap teamMap) &&
                            (result = teamMap.GetSpecificInfluenceMapOfTeam<T>(behaviourTag, abilityAttributes.AbilityInfluenceMapType, teamComponent.TeamID)) != null)
                        {
                            return result;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Applies the modifier delegate to every map cell covered by each point of the target's
        /// area, shaped by the ability's TargetAreaType. The map comes from the entity's own
        /// GridComponent when it has one and from the ancestor lookup otherwise. A null map makes
        /// the call a no-op, and area types other than the four handled below change nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ModifyInfluenceMapForAOE<T>
        (
            Entity<Sim> entity,
            Target<Sim> target,
            AbilityAttributes ability,
            InfluenceMap<T>.CellValueModifier modifyAbilityGridDelegate,
            TeamMap teamMap,
            EntityProcess<Sim, SimCreationPayload> entityProcess
        ) where T : struct, System.IEquatable<T>
        {
            InfluenceMap<T> active_influence_map = entity.TryGetComponent(out GridComponent gridComponent) ?
                                                gridComponent.GetInfluenceMap<T>(ability.AbilityInfluenceMapType) :
                                                GetActiveInfluenceMapForAbility<T>(entity, ability, teamMap);

            if (active_influence_map == null)
            {
                return;
            }

            UnitAttributes unit_attributes = entityProcess.UnitAttributesTable[entity.PrototypeID];
            // Edge length of one map cell in world units; with Scale 2 and GridCellSize 1 this is
            // 2.
            Fixed64 cell_scaled_edge_length = Fixed64.FromInt(active_influence_map.Scale) * active_influence_map.GridCellSize;
            // With an edge of 2 and a unit radius of 1 this is 2 * 2 + 1 = 5.
            Fixed64 radius_extent = (cell_scaled_edge_length * 2) + unit_attributes.Radius; // added on 2 cells for wiggle room

            foreach (var area_target in target.TargetArea)
            {
                Fixed64Vector2 origin = (Fixed64Vector2)area_target;
                switch (ability.TargetAreaType)
                {
                    case TargetAreaType.Circular:
                    case TargetAreaType.CircularIgnoreObstacles:
                    {
                        Fixed64 circle_extent = radius_extent;
                        // Only the obstacle-aware circle adds the ability's maximum area radius;
                        // the ignore-obstacles variant uses the padding alone.
                        if (ability.TargetAreaType == TargetAreaType.Circular)
                        {
                            circle_extent += ability.AreaRadiusMax;
                        }

                        // With padding 5, AreaRadiusMax 7 and an edge of 2, this gives 12 / 2 = 6
                        // cells.
                        int radius_cells = Fixed64.ToInt(circle_extent / cell_scaled_edge_length);
                        active_influence_map.ModifyCellValuesInCircle(origin, radius_cells, modifyAbilityGridDelegate);
                        break;
                    }
                    case TargetAreaType.Rectangular:
                    case TargetAreaType.RectangularIgnoreObstacles:
                    {
                        Fixed64Vector2 extents = ability.AreaRectangleLengthMax;
                        // Halves the configured width and lengthens the length by the padding at
                        // both ends: a length max of (4, 10) with padding 5 becomes (2, 20).
                        extents = new Fixed64Vector2(extents.x / Fixed64.Two, extents.y + (radius_extent * Fixed64.Two));
                        // The smaller component, 2 in that example, serves as the capsule radius.
                        Fixed64 lowest_extent = Numeric.Min(extents.x, extents.y);
                        // When the entity's facing, converted to radians, is at most pi/2, a
                        // quarter turn is added to the target's angle before either shape is
                        // drawn; the result is stored back on area_target.
                        area_target.AngleRadians = new Degree(entity.GetComponent<Rotation>().Angle).Radians <= Real.Pi.Constant() / Real.Two.Constant() ? area_target.AngleRadians + new AngleRadians(Real.Pi.Constant() / Real.Two.Constant()) : area_target.AngleRadians;
                        if (ability.TargetAreaType == TargetAreaType.Rectangular)
                        {
                            // The obstacle-aware rectangle is drawn as a capsule oriented from Up
                            // by the target angle, with length extents.y and radius lowest_extent.
                            active_influence_map.ModifyCellValuesInCapsule(origin,
                                Fixed64Vector2.Up,
                                extents.y,
                                area_target.AngleRadians,
                                lowest_extent, modifyAbilityGridDelegate);
                        }
                        else
                        {
                            // The ignore-obstacles variant draws a true rectangle with the full
                            // extents and passes a vector of one cell edge length in each axis.
                            active_influence_map.ModifyCellValuesInRectangle(
                                origin,
                                Fixed64Vector2.One * cell_scaled_edge_length,
                                extents,
                                area_target.AngleRadians,
                                modifyAbilityGridDelegate);
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the map and cell arguments and returns the current value plus one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int IncreaseDefenseGridValue(InfluenceMap<int> influenceMap, GridCellID cellID, int currentValue)
        {
            return currentValue + 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int IncreaseAbilityGridValue(InfluenceMap<int> influenceMap, GridCellID cellID, int currentValue)
        {
            return currentValue + 1;
        }
        /// <summary>
        /// Subtracts one with no lower bound, so repeated use can take a cell below zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int DecreaseAbilityGridValue(InfluenceMap<int> influenceMap, GridCellID cellID, int currentValue)
        {
            return currentValue - 1;
        }
    }
}
