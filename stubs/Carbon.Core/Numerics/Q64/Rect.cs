// Stands in for the absent engine: axis-aligned rectangle on the ground plane.
namespace Carbon.Core.Numerics.Q64
{
    public enum RectCorner
    {
        BottomLeft,
        TopLeft,
        BottomRight,
        TopRight,
    }

    public struct Rect : System.IEquatable<Rect>
    {
        public static readonly Rect Zero = default;

        public Vector2 Min;
        public Vector2 Max;

        public Rect(Vector2 center, Real width, Real height)
        {
            Vector2 half = new Vector2(width / 2, height / 2);
            Min = center - half;
            Max = center + half;
        }

        public Rect(Vector2 center, Vector2 size)
            : this(center, size.X, size.Y)
        {
        }

        public static Rect Create(Vector2 min, Vector2 max) => new Rect { Min = min, Max = max };

        public Vector2 min => Min;

        public Vector2 max => Max;

        public Vector2 Center => (Min + Max) / 2;

        public Vector2 Centre => Center;

        public Vector2 Corner(RectCorner corner)
        {
            switch (corner)
            {
                case RectCorner.BottomLeft:
                    return Min;
                case RectCorner.TopLeft:
                    return new Vector2(Min.X, Max.Y);
                case RectCorner.BottomRight:
                    return new Vector2(Max.X, Min.Y);
                default:
                    return Max;
            }
        }

        public Vector2 Size => Max - Min;

        public Real Width => Max.X - Min.X;

        public Real Height => Max.Y - Min.Y;

        public int GetChecksum() => Min.GetChecksum() * 31 + Max.GetChecksum();

        public static bool operator ==(Rect a, Rect b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(Rect a, Rect b) => !(a == b);

        public bool Equals(Rect other) => this == other;

        public override bool Equals(object obj) => obj is Rect other && this == other;

        public override int GetHashCode() => System.HashCode.Combine(Min, Max);

        public bool Contains(Vector2 point) => point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y;

        public bool Overlaps(Rect other) => Min.X <= other.Max.X && other.Min.X <= Max.X && Min.Y <= other.Max.Y && other.Min.Y <= Max.Y;

        // The unit cells the min and max corners fall in (coordinates rounded down).
        public Carbon.Core.Grid.GridCellID MinCellID => new Carbon.Core.Grid.GridCellID((int)Min.X, (int)Min.Y);

        public Carbon.Core.Grid.GridCellID MaxCellID => new Carbon.Core.Grid.GridCellID((int)Max.X, (int)Max.Y);
    }
}
