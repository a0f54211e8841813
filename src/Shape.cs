using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data.Collision;

namespace Carbon.Simulation
{
    /// <summary>
    /// An entity's shape, as its shape initializer gives it from the blueprint's shape attributes
    /// (a circle, a box or an arc), and the footprint the sight predicates and the proximity
    /// searches measure edge to edge: the circle around the entity's position that holds its
    /// whole shape, whatever the shape's rotation.
    /// </summary>
    public abstract class Shape
    {
        private Real mRotation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Shape(ShapeType type)
        {
            Type = type;
        }

        public ShapeType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        /// <summary>
        /// The radius, around the entity's position, of the circle that holds the whole shape.
        /// </summary>
        public abstract Real Radius { get; }

        /// <summary>
        /// The shape's rotation about the entity's position, in radians.
        /// </summary>
        public Real Rotation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRotation; }
        }

        /// <summary>
        /// Turns the shape by the angle, in radians, about the entity's position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyRotation(Real angle)
        {
            mRotation += angle;
        }

        /// <summary>
        /// The entity's footprint: a circle at its position with the radius of its shape (zero
        /// without one).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Circle GetShape(Entity<Sim> entity)
        {
            return new Circle(PositionComponent.GetPosition2(entity), MoverHelper.GetRadius(entity));
        }
    }
}
