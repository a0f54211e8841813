// Stands in for the absent engine: line segment on the ground plane.
namespace Carbon.Core.Math
{
    using Carbon.Core.Numerics.Q64;

    public readonly struct Segment2
    {
        public readonly Vector2 Start;
        public readonly Vector2 End;

        public Segment2(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }
    }
}
