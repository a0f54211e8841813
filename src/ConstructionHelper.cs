namespace Carbon.Simulation
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using Carbon.Core.Entities;
    using Carbon.Core.Grid;
    using Carbon.Core.Map;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Logging;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Helper class for construction.
    /// </summary>
    public static partial class ConstructionHelper
    {
        /// <summary>
        /// Entities created in the ghost stage are those that can be thrown away without having any effect on the simulation.
        /// These may be created for, say, calculating whether a potential structure builds.
        /// </summary>
        public const EntityLifetimeStage kGhostStage = EntityLifetimeStage.Instantiation;

        /// <summary>
        /// The expected number of constructors per tick.
        /// </summary>
        public const int kExpectedConstructorsPerTick = 50;

        /// <summary>
        /// Generates unique identifiers for ongoing asset constructions.
        /// </summary>
        public static IDGenerator ConstructionIDGenerator;

        /// <summary>
        /// Value representing an invalid construction ID.
        /// </summary>
        public const uint kInvalidConstructionID = 0u;

        /// <summary>
        /// Initializes the construction helper utility.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            // IDs are drawn from Int32.MinValue + 1 up to Int32.MaxValue minus a quarter of the
            // full int range. The range is 4294967295 / 4 = 1073741823, giving an upper bound of
            // 1073741824.
            var generator = new UniqueRangedIDGenerator();
            // The lower bound starts above Int32.MinValue, and the long cast keeps the range
            // subtraction from overflowing int.
            generator.Initialize(Int32.MinValue + 1, (int) (Int32.MaxValue - ((long) Int32.MaxValue - Int32.MinValue) / 4));
            ConstructionIDGenerator = generator;
        }

        /// <summary>
        /// Shuts down the construction helper utility.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            // Initialize must have run first; otherwise ConstructionIDGenerator is null here.
            ConstructionIDGenerator.Shutdown();
        }

        /// <summary>
        /// Client Side check for if the construct position is valid
        /// </summary>
        /// <returns>True if the construction is valid.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateConstruction(Entity<Sim> constructor, Vector2 positionToConstruct, EntityBlueprint blueprintToConstruct, RTSGameMap rtsGameMap)
        {
            // The discard drops the anchor entity when only the yes/no result is needed.
            return ValidateConstruction(constructor, positionToConstruct, blueprintToConstruct, rtsGameMap, out _);
        }

        /// <summary>
        /// Like <see cref="ValidateConstruction(Carbon.Core.Entities.Entity{Carbon.Simulation.Sim},Carbon.Core.Numerics.Q64.Vector2,Carbon.Simulation.EntityBlueprint,Carbon.Core.Map.RTSGameMap)"/> but evaluates the structure
        /// as if located on the anchor entity, if any.
        /// </summary>
        /// <param name="constructor">The constructor.</param>
        /// <param name="positionToConstruct">The position to construct.</param>
        /// <param name="blueprintToConstruct">The blueprint.</param>
        /// <param name="rtsGameMap">The RTS game map.</param>
        /// <param name="anchorEntity">Optionally, an entity to use the position of as a possible anchor. Not applied to constructions on the perimeter.</param>
        /// <returns>True if the construction is valid.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateConstruction(Entity<Sim> constructor, Vector2 positionToConstruct, EntityBlueprint blueprintToConstruct, RTSGameMap rtsGameMap,
                                                out Entity<Sim> anchorEntity)
        {
            // Three paths exist: perimeter-snapped, anchored to the constructor's anchor entity,
            // and a plain grid test.
            ConstructionAttributes constructionAttributes = blueprintToConstruct.ConstructionLegacy;

            RTSGameMap snappedGameMap = rtsGameMap;
            Vector2 snapPosition;
            bool result;

            // Snap structures to the hex-edge via their "action anchors".
            if (constructionAttributes.PerimeterSnap != PerimeterSnapType.DISABLED)
            {
                RTSGameMap map;
                // The perimeter path returns true even when the foundation is blocked; in that
                // case only the snap position is clamped to the wall.
                snappedGameMap.PlaceOnPerimeterRing(positionToConstruct, out map);
                snapPosition = map.SimPosition;
                result = ConstructionHelper.IsFoundationAreaOpen(map, constructionAttributes.FoundationLegacy, snapPosition);

                // If we're clamped off then get the closest boundary position and use that position to construct on the snap position and set a flag to indicate the need to reorientate the structure.
                if (result == false)
                {
                    map.ClampToWall(snappedGameMap.MapPosition, out map);
                    snapPosition = map.SimPosition;
                }
                // The anchor is the node entity at the snapped perimeter position, not the
                // constructor's anchor.
                anchorEntity = snappedGameMap.TransformToNode<Sim, SimCreationPayload>(map).Entity;
                return true;
            }

            // Calculate anchored positions.
            var mapConstructor = constructor.Get<MapConstructorComponent>();
            float? anchorHeightOffset;
            Grid2 grid;
            GridRect gridRect;
            // The anchored path applies only when the constructor has an anchor entity, the
            // blueprint does not require the constructor itself to be anchored, and
            // GetAnchoredPositions succeeds.
            if (mapConstructor != null &&
                mapConstructor.AnchorEntity != null &&
                constructionAttributes.ConstructorMustBeAnchored == false &&
                GetAnchoredPositions(mapConstructor.AnchorProvided,
                                     constructor.Get<MovementComponent>().MaxRange.ToFloat(),
                                     positionToConstruct,
                                     mapConstructor.AnchorEntity,
                                     out snapPosition,
                                     out Vector2 anchorPoint,
                                     out grid,
                                     out gridRect,
                                     out anchorHeightOffset))
            {
                // If we're outside the anchor range, there is no point in testing it.
                if (((anchorPoint - snapPosition).Magnitude) >
                    mapConstructor.AnchorEntity.GetOrCreate<ActionAnchorComponent>().AnchorRange.ToFloat())
                {
                    // A snap point farther from the anchor than AnchorRange fails without running
                    // any grid test.
                    result = false;
                }
                else
                {
                    // Otherwise snap the map and test it.
                    snappedGameMap = rtsGameMap.SnapGameMapToPosition(snapPosition, out snapPosition);
                    // Both the line-of-sight area around the anchor point and the buildable test
                    // on the snapped map must pass.
                    var open = rtsGameMap.LineOfSightLayer.IsAreaOpen(new GridRect(anchorPoint, grid)) &&
                               rtsGameMap.IsBuildableTest(snappedGameMap, gridRect, 5, (int) constructionAttributes.Layer);
                    result = open;
                    if (open)
                    {
                        // anchorEntity is set only on success; every failure path falls through
                        // and reports null.
                        anchorEntity = mapConstructor.AnchorEntity;
                        return true;
                    }
                }
            }
            else
            {
                // This is the plain path, used when no usable anchor exists.
                snappedGameMap = rtsGameMap.SnapGameMapToPosition(positionToConstruct, out snapPosition);
                GridRect snappedGridRect;
                bool areaBuildable = snappedGameMap.IsAreaBuildable(snapPosition,
                                                                    constructionAttributes.Layer,
                                                                    GridConnectivityModifierAttributes.IgnoreStructure,
                                                                    constructionAttributes.FoundationLegacy);
                // Even foundation dimensions use the even-size rotation case, so the rect lines up
                // with grid edges rather than cell centres.
                snappedGameMap.Rotate(constructor.Position, (constructionAttributes.FoundationLegacy.Dimensions & 1) == 0, out snappedGameMap, out snappedGridRect);
                bool gridOpen = snappedGameMap.CompletelyUnCoveredByBarrier(snappedGridRect);
                result = gridOpen && areaBuildable;
            }

            // Every path that reaches this point reports no anchor, whether the result is true or
            // false.
            anchorEntity = null;
            return result;
        }

        /// <summary>
        /// Determines whether the specified foundation can be built at a given position on a map.
        /// </summary>
        /// <param name="rtsGameMap">The rts game map.</param>
        /// <param name="foundation">The foundation.</param>
        /// <param name="constructionPosition">The construction position.</param>
        /// <returns>
        ///   <c>true</c> if [is foundation area open] [the specified rts game map]; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFoundationAreaOpen(RTSGameMap rtsGameMap, Grid2 foundation, Vector2 constructionPosition)
        {
            // The foundation is rotated at the position with the even or odd case picked from its
            // dimensions, and the result is tested against the Structure layer.
            rtsGameMap.Rotate(constructionPosition, (foundation.Dimensions & 1) == 0, out RTSGameMap map, out GridRect gridRect);
            return map.CompletelyUnCoveredByBarrier(gridRect) &&
                   rtsGameMap.IsBuildableTest(map, gridRect, 2, (int) ConstructionLayer.Structure);
        }

        /// <summary>
        /// The check is compiled only in DEBUG builds; in release builds calls to it are removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertEntityIsInGhostStage(Entity<Sim> entity)
        {
            SimAssert.That(entity.LifetimeStage == ConstructionHelper.kGhostStage);
        }
    }
}
