// Stands in for the absent engine: half-plane bounded by a line through Point, Normal pointing out of it.
namespace Carbon.Core.Numerics.Q64
{
    using System;

    public readonly struct Semiplane : IEquatable<Semiplane>
    {
        public static readonly Semiplane None = default;

        public readonly Vector2 Normal;
        public readonly Vector2 Point;

        private Semiplane(Vector2 normal, Vector2 point)
        {
            Normal = normal;
            Point = point;
        }

        public static Semiplane Create(Vector2 normal, Vector2 point) => new Semiplane(normal.Normalized, point);

        public bool Equals(Semiplane other) => Normal == other.Normal && Point == other.Point;

        public override bool Equals(object obj) => obj is Semiplane other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Normal, Point);
    }
}
