using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data.Collision;

namespace Carbon.Simulation
{
    /// <summary>
    /// A box of the given full size whose centre sits at the origin's offset from the entity's
    /// position. On the ground (X and Z; Y is height) the circle about the position that holds it
    /// reaches its farthest corner, wherever the box is turned.
    /// </summary>
    public sealed class BoxShape : Shape
    {
        private readonly Vector3 mSize;
        private readonly Vector3 mOrigin;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BoxShape(Vector3 size, Vector3 origin, ShapeType shapeType)
            : base(shapeType)
        {
            mSize = size;
            mOrigin = origin;
        }

        public override Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A 4 by 2 box centred on the position reaches (2, 1): radius sqrt(5).
                var farthestCorner = new Vector2(
                    Real.Abs(mOrigin.X) + mSize.X * Real.Half,
                    Real.Abs(mOrigin.Z) + mSize.Z * Real.Half);
                return farthestCorner.Magnitude;
            }
        }
    }
}
