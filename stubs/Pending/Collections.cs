// temporary; replaced by the numerics part at merge.
namespace Carbon.Core.Numerics.Q64
{
    public struct Vector2
    {
    }

    public struct Circle
    {
    }

    public struct Rect
    {
        public bool Contains(Vector2 point) => false;
    }
}
