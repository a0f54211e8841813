/*
 * Describes a fixed circle for collision: the constructor marks the base Shape as a circle and
 * keeps the radius, which the Radius override then returns unchanged.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data.Collision;

namespace Carbon.Simulation
{
    /// <summary>
    /// A circle of the given radius about the entity's position.
    /// </summary>
    public sealed class CircleShape : Shape
    {
        private readonly Real mRadius;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CircleShape(Real radius)
            : base(ShapeType.Circle)
        {
            mRadius = radius;
        }

        /// <summary>
        /// Any radius, zero or negative included, comes back exactly as it was passed to the
        /// constructor.
        /// </summary>
        public override Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRadius; }
        }
    }
}
