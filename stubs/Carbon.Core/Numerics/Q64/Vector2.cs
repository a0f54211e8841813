// Stands in for the absent engine: 2D vector of Q32.32 reals (ground plane).
namespace Carbon.Core.Numerics.Q64
{
    using System;

    public struct Vector2 : IEquatable<Vector2>
    {
        public static readonly Vector2 Zero = default;
        public static readonly Vector2 One = new Vector2(1, 1);
        public static readonly Vector2 Up = new Vector2(0, 1);
        public static readonly Vector2 MaxValue = new Vector2(Real.MaxValue, Real.MaxValue);
        public static readonly Vector2 zero = Zero;
        public static readonly Vector2 kZero = Zero;

        public Real X;
        public Real Y;

        public Vector2(Real x, Real y)
        {
            X = x;
            Y = y;
        }

        public Real x
        {
            get => X;
            set => X = value;
        }

        public Real y
        {
            get => Y;
            set => Y = value;
        }

        public Real SqrMagnitude => X * X + Y * Y;

        public Real SquaredMagnitude => SqrMagnitude;

        public Real Magnitude => Real.Sqrt(SqrMagnitude);

        public Real Length => Magnitude;

        public Vector2 Normalized
        {
            get
            {
                Real length = Magnitude;
                return length == Real.Zero ? Zero : new Vector2(X / length, Y / length);
            }
        }

        public Vector2 Unorm => Normalized;

        // Long enough to normalize: the squared length does not round to zero (length above about 2^-16).
        public bool LongEnough() => SqrMagnitude.RawValue > 0;

        public void Normalize() => this = Normalized;

        // Onto the ground plane of 3D space: X stays X, Y becomes Z, height is Y.
        public Vector3 SimVector2ToSimVector3() => new Vector3(this, Real.Zero);

        public Vector3 SimVector2ToSimVector3(Real height) => new Vector3(this, height);

        public int GetChecksum() => X.GetChecksum() * 31 + Y.GetChecksum();

        // Equal within a few units of the last place, so rounding in fixed-point steps does not matter.
        public static bool AlmostEqual(Vector2 a, Vector2 b)
        {
            const long kTolerance = 16;
            return System.Math.Abs(a.X.RawValue - b.X.RawValue) <= kTolerance && System.Math.Abs(a.Y.RawValue - b.Y.RawValue) <= kTolerance;
        }

        // The ground point in the world (x, 0, y).
        public Vector3 ToWorld() => new Vector3(this, Real.Zero);

        public void SetX(Real x) => X = x;

        public void SetY(Real y) => Y = y;

        public static Vector2 LerpUnclamped(Vector2 from, Vector2 to, Real t) => from + (to - from) * t;

        public static Real Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;

        public static Real SqrDistance(Vector2 a, Vector2 b) => (a - b).SqrMagnitude;

        public static Real Distance(Vector2 a, Vector2 b) => (a - b).Magnitude;

        public static Real SquareMagnitude(Vector2 v) => v.SqrMagnitude;

        // The squared length of a vector taken as an offset.
        public static Real DistanceSquare(Vector2 offset) => offset.SqrMagnitude;

        // This vector's part along the other (zero along a zero vector).
        public Vector2 Project(Vector2 onto)
        {
            Real ontoSquared = onto.SqrMagnitude;
            return ontoSquared == Real.Zero ? Zero : onto * (Dot(this, onto) / ontoSquared);
        }

        // The point moved by the offset.
        public Vector2 translate(Vector2 offset) => this + offset;

        // The point of the segment from start to end closest to this one (start for an empty segment).
        public Vector2 ClosestPointOnLineSegment(Vector2 start, Vector2 end)
        {
            Vector2 segment = end - start;
            Real lengthSquared = segment.SqrMagnitude;
            if (lengthSquared == Real.Zero)
            {
                return start;
            }

            Real along = Real.Min(Real.One, Real.Max(Real.Zero, Dot(this - start, segment) / lengthSquared));
            return start + segment * along;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, Real b) => new Vector2(a.X * b, a.Y * b);
        public static Vector2 operator *(Real a, Vector2 b) => new Vector2(a * b.X, a * b.Y);
        public static Vector2 operator /(Vector2 a, Real b) => new Vector2(a.X / b, a.Y / b);

        // From a to b by t (0 gives a, 1 gives b).
        public static Vector2 Lerp(Vector2 a, Vector2 b, Real t) => a + (b - a) * t;

        // Turned counter-clockwise by the angle in radians.
        public static Vector2 Rotate(Vector2 vector, Real radians)
        {
            Real cos = Real.Cos(radians);
            Real sin = Real.Sin(radians);
            return new Vector2(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
        }
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 other) => this == other;

        public override bool Equals(object obj) => obj is Vector2 other && this == other;

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => $"({X}, {Y})";
    }
}
