/*
 * Describes the shape an entity collides with: a circle of Radius, a box given by size and origin,
 * or an arc given by middle-line radius, half angle and half thickness, chosen by ShapeType.
 * Fields for every kind are stored side by side, so values for kinds not chosen are kept but
 * describe a different shape. SizeMultiplier starts at one in the constructor, leaving shapes
 * unscaled when the data never sets it.
 */
using Carbon.Core;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Attributes;
using Carbon.Simulation.Data.Collision;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ShapeAttributes : EntityBlueprintElement
    {
        private Real radius;
        private ShapeType shapeType;
        /// <summary>
        /// Full extents, so the box reaches half of each value from its centre; a size of (4, 2, 6)
        /// reaches 2, 1 and 3.
        /// </summary>
        private Vector3 boxSize;
        /// <summary>
        /// An origin of zero puts the box's centre on the entity's position.
        /// </summary>
        private Vector3 boxOrigin;
        private Real arcRadius;
        /// <summary>
        /// In radians; an arc spanning a quarter circle, pi/2, takes pi/4, about 0.785.
        /// </summary>
        private Real arcHalfAngleRadians;
        /// <summary>
        /// The band runs from ArcRadius minus this to ArcRadius plus this; radius 5 and half
        /// thickness 1 cover 4 to 6.
        /// </summary>
        private Real arcHalfThickness;
        private Real sizeMultiplier;

        public ShapeAttributes()
        {
            // Unscaled unless the data says otherwise.
            sizeMultiplier = Real.One;
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Radius", "Radius", "Radius of the circle used to collide against this entity.")]
        public Real Radius
        {
            get => radius;
            set => SetField(ref radius, value);
        }
    
        /// <summary>
        /// Which shape the entity takes: the circle of Radius (the default), a box or an arc.
        /// </summary>
        [PropertyMetadata(true, "Shape Type", "Shape", "The kind of shape the entity takes: Circle (of Radius), Box or Arc.")]
        public ShapeType ShapeType
        {
            get => shapeType;
            set => SetField(ref shapeType, value);
        }

        /// <summary>
        /// A box's full extents along X, Y and Z.
        /// </summary>
        [PropertyMetadata(true, "Box Size", "Shape", "Full size of the box along each axis.")]
        public Vector3 BoxSize
        {
            get => boxSize;
            set => SetField(ref boxSize, value);
        }

        /// <summary>
        /// Where a box's centre sits relative to the entity's position.
        /// </summary>
        [PropertyMetadata(true, "Box Origin", "Shape", "Offset of the box's centre from the entity's position.")]
        public Vector3 BoxOrigin
        {
            get => boxOrigin;
            set => SetField(ref boxOrigin, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Arc Radius", "Shape", "Radius of the arc's middle line.")]
        public Real ArcRadius
        {
            get => arcRadius;
            set => SetField(ref arcRadius, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Arc Half Angle Radians", "Shape", "Half the angle the arc spans, in radians.")]
        public Real ArcHalfAngleRadians
        {
            get => arcHalfAngleRadians;
            set => SetField(ref arcHalfAngleRadians, value);
        }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Arc Half Thickness", "Shape", "Half the arc's thickness across its middle line.")]
        public Real ArcHalfThickness
        {
            get => arcHalfThickness;
            set => SetField(ref arcHalfThickness, value);
        }

        /// <summary>
        /// Scales a circle's radius and a box's size and origin.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Size Multiplier", "Shape", "Scales the circle's radius and the box's size and origin.")]
        public Real SizeMultiplier
        {
            // Its metadata names circle and box values but not arc ones; with a multiplier of 2, a
            // radius of 3 acts as 6 and a box size of (4, 2, 6) acts as (8, 4, 12).
            get => sizeMultiplier;
            set => SetField(ref sizeMultiplier, value);
        }
    }
}
