// Stands in for the absent engine: circle on the ground plane.
namespace Carbon.Core.Numerics.Q64
{
    public struct Circle : System.IEquatable<Circle>
    {
        public Vector2 Center;
        public Real Radius;

        public Circle(Vector2 origin, Real radius)
        {
            Center = origin;
            Radius = radius;
        }

        public Vector2 Position => Center;

        public Vector2 Origin => Center;

        public static Circle From(Vector2 origin, Real radius) => new Circle(origin, radius);

        public static bool operator ==(Circle a, Circle b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(Circle a, Circle b) => !(a == b);

        public bool Equals(Circle other) => this == other;

        public override bool Equals(object obj) => obj is Circle other && this == other;

        public override int GetHashCode() => System.HashCode.Combine(Center, Radius);

        public bool Contains(Vector2 point) => Vector2.SqrDistance(Center, point) <= Radius * Radius;

        public bool IsOverlappedBy(Circle other)
        {
            Real reach = Radius + other.Radius;
            return Vector2.SqrDistance(Center, other.Center) <= reach * reach;
        }

        // The squared distance between the centres when the two circles overlap, else none.
        public Real? GetIntersectionDistance(Circle other)
        {
            Real squaredDistance = Vector2.SqrDistance(Center, other.Center);
            Real reach = Radius + other.Radius;
            return squaredDistance <= reach * reach ? squaredDistance : null;
        }

        // Gap between the two rims; negative when they overlap.
        public static Real Distance(Circle a, Circle b) => Vector2.Distance(a.Center, b.Center) - a.Radius - b.Radius;
    }
}
