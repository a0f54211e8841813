using Carbon.Core;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Holds only the collision circle; the spacing buffer on the mover data is added to it during
    /// group movement.
    /// </summary>
    [AttributeType]
    public sealed class ShapeAttributes : EntityBlueprintElement
    {
        private Real radius;

        public ShapeAttributes()
        {
        }

        /// <summary>
        /// Radius cannot be negative; zero is allowed and gives a point collider.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Radius", "Radius", "Radius of the circle used to collide against this entity.")]
        public Real Radius
        {
            get => radius;
            set => SetField(ref radius, value);
        }
    }
}
