using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data.Collision;

namespace Carbon.Simulation
{
    /// <summary>
    /// A band along a circle's arc about the entity's position: the arc's middle line has the given
    /// radius and spans twice the half angle; the band reaches the half thickness to either side.
    /// </summary>
    public sealed class ArcShape : Shape
    {
        private readonly Real mArcRadius;
        private readonly Real mHalfAngleRadians;
        private readonly Real mHalfThickness;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArcShape(Real arcRadius, Real halfAngleRadians, Real halfThickness)
            : base(ShapeType.Arc)
        {
            mArcRadius = arcRadius;
            mHalfAngleRadians = halfAngleRadians;
            mHalfThickness = halfThickness;
        }

        /// <summary>
        /// The band's outer edge, whatever angle the arc spans.
        /// </summary>
        public override Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mArcRadius + mHalfThickness; }
        }
    }
}
