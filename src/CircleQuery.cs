using System.Runtime.CompilerServices;
using Carbon.Core.Algorithms;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// The shape of a proximity search: the source circle grown by the search range; an entity's
    /// circle that overlaps it is within range, edge to edge.
    /// </summary>
    public struct CircleQuery : IShapeQuery
    {
        private readonly Circle mReach;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CircleQuery(Circle source, Real searchRange)
        {
            mReach = Circle.From(source.Position, source.Radius + searchRange);
        }

        public Rect BoundingRectangle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Carbon.Core.Algorithms.BoundingRectangle.From(mReach.Position, mReach.Radius); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Overlaps(Circle circle)
        {
            return mReach.IsOverlappedBy(circle);
        }
    }
}
