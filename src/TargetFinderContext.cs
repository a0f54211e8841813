/*
 * Describes where, and in which direction, a target search runs for a source entity. Flags record
 * whether a position and a direction were actually given, and optional influence maps, a height
 * grid layer and a grid rectangle can be attached. The shorter constructors chain to the
 * parameterless one, so every field they leave out, including the readonly maps, grid layer and
 * rectangle, starts at its default.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct TargetFinderContext
    {
        private TargetFinderContext(Entity<Sim> sourceEntity,
                                    Vector2 searchPosition,
                                    Orientation2 searchDirection,
                                    InfluenceMapContext influenceMaps,
                                    HeightGridLayer heightGridLayer,
                                    GridRect gridRect,
                                    bool hasPosition,
                                    bool hasDirection)
        {
            SourceEntity = sourceEntity;
            SearchPosition = searchPosition;
            SearchDirection = searchDirection;
            InfluenceMaps = influenceMaps;
            HeightGridLayer = heightGridLayer;
            GridRect = gridRect;
            HasPosition = hasPosition;
            HasDirection = hasDirection;
        }

        public TargetFinderContext(Entity<Sim> sourceEntity,
                                   Vector2 searchPosition,
                                   Orientation2 searchDirection)
            : this()
        {
            SourceEntity    = sourceEntity;
            SearchPosition  = searchPosition;
            SearchDirection = searchDirection;
            HasPosition     = true;
            HasDirection    = true;
        }

        public TargetFinderContext(Entity<Sim> sourceEntity)
            : this()
        {

            SourceEntity     = sourceEntity;
            // The position is read from the entity's PositionComponent, so this constructor
            // expects the entity to have one.
            SearchPosition   = PositionComponent.GetPosition2(sourceEntity);
            SearchDirection  = default;
            HasPosition      = true;
            // HasDirection records only whether the entity has an OrientationComponent;
            // SearchDirection itself stays at its default orientation rather than taking the
            // entity's facing.
            HasDirection     = sourceEntity.HasComponent<OrientationComponent>();
            
        }

        public TargetFinderContext(Entity<Sim> sourceEntity, Vector2 searchPosition)
            : this()
        {
            SourceEntity    = sourceEntity;
            SearchPosition  = searchPosition;
            SearchDirection = default;
            HasPosition     = true;
            HasDirection    = false;
        }

        public TargetFinderContext(Entity<Sim> sourceEntity, Orientation2 searchDirection)
            : this()
        {
            SourceEntity    = sourceEntity;
            SearchPosition  = default;
            SearchDirection = searchDirection;
            // HasPosition false marks SearchPosition as the default vector rather than a given
            // location.
            HasPosition     = false;
            HasDirection    = true;
        }

        /// <summary>
        /// This constructor does not chain to this(), so C# requires it to assign every field
        /// itself, which it does.
        /// </summary>
        public TargetFinderContext(Entity<Sim> sourceEntity,
                                   Vector2 searchPosition,
                                   Orientation2 searchDirection,
                                   InfluenceMapContext influenceMaps,
                                   HeightGridLayer heightGridLayer,
                                   GridRect gridRect)
        {
            SourceEntity = sourceEntity;
            HasPosition = true;
            HasDirection = true;
            SearchPosition = searchPosition;
            SearchDirection = searchDirection;
            InfluenceMaps = influenceMaps;
            HeightGridLayer = heightGridLayer;
            GridRect = gridRect;
        }

        public Entity<Sim> SourceEntity;
        public Vector2 SearchPosition;
        public Orientation2 SearchDirection;
        
        /// <summary>
        /// The two flags are fixed by the constructor, while the three search fields above stay
        /// writable after construction.
        /// </summary>
        public readonly bool HasPosition;
        public readonly bool HasDirection;

        /// <summary>
        /// No defaults for now. Would have to add a method for TargetFinderContext
        /// assignment handling the change of influence maps.
        /// </summary>
        public readonly InfluenceMapContext InfluenceMaps;
        public readonly HeightGridLayer HeightGridLayer;
        public readonly GridRect GridRect;
    }
}
