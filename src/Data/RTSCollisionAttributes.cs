/*
 * Holds an entity's collision settings: whether it stays inside map bounds, may overlap map
 * obstacles, takes part in spreading, which entity layers it collides with, and whether it
 * collides in 2D or 3D. Each property stores through SetField inherited from
 * EntityBlueprintElement, and the empty constructor leaves all five fields at their type defaults.
 */
using Carbon.Core;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class RTSCollisionAttributes : EntityBlueprintElement
    {
        private bool remainsInsideMapBounds;
        private bool overlapsMapObstacles;
        /// <summary>
        /// The spreading settings in MoverAttributes describe how an idle entity moves away from
        /// neighbours; this flag marks whether the owner is considered in that spreading.
        /// </summary>
        private bool considerForSpreading;
        private RTSCollisionLayer entityCollisionLayer;
        /// <summary>
        /// Uses the same Dimensions type as MoverAttributes.MoverType, so movement and collision
        /// each choose 2D or 3D separately.
        /// </summary>
        private Dimensions collisionDimension;

        public RTSCollisionAttributes()
        {
        }

        [PropertyMetadata(true, "Remains Inside Map Bounds", "Collision", "Whether the collider is constrained to remain inside the map bounds.")]
        public bool RemainsInsideMapBounds
        {
            get => remainsInsideMapBounds;
            set => SetField(ref remainsInsideMapBounds, value);
        }

        [PropertyMetadata(true, "Overlaps Map Obstacles", "Collision", "Whether the collider can overlap with map obstacles.")]
        public bool OverlapsMapObstacles
        {
            get => overlapsMapObstacles;
            set => SetField(ref overlapsMapObstacles, value);
        }

        [PropertyMetadata(true, "Consider for Spreading", "Collision", "Whether the owner entity should be considered for spreading.")]
        public bool ConsiderForSpreading
        {
            get => considerForSpreading;
            set => SetField(ref considerForSpreading, value);
        }

        [PropertyMetadata(true, "Entity Collision Layer", "Collision", "Which Entities does this collider collides with, by layer.")]
        public RTSCollisionLayer EntityCollisionLayer
        {
            get => entityCollisionLayer;
            set => SetField(ref entityCollisionLayer, value);
        }

        [PropertyMetadata(true, "Collision Dimension", "Collision", "Whether the collider collides in 2D or 3D.")]
        public Dimensions CollisionDimension
        {
            get => collisionDimension;
            set => SetField(ref collisionDimension, value);
        }
    }
}
