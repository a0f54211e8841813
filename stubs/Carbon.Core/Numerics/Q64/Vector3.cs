// Stands in for the absent engine: 3D vector of Q32.32 reals; X and Z lie on the ground, Y is height.
namespace Carbon.Core.Numerics.Q64
{
    using System;

    public struct Vector3 : IEquatable<Vector3>
    {
        public static readonly Vector3 Zero = default;
        public static readonly Vector3 kZero = Zero;
        public static readonly Vector3 kUp = new Vector3(0, 1, 0);

        // Heading zero of Orientation2 (+X), on the ground.
        public static readonly Vector3 Forward = new Vector3(1, 0, 0);

        public Real X;
        public Real Y;
        public Real Z;

        public Vector3(Real x, Real y, Real z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(Vector2 xz, Real y)
        {
            X = xz.X;
            Y = y;
            Z = xz.Y;
        }

        public Real x
        {
            get => X;
            set => X = value;
        }

        public Real z
        {
            get => Z;
            set => Z = value;
        }

        public Vector2 XZ => new Vector2(X, Z);

        public Vector2 xz => XZ;

        public bool IsZero => X.IsZero && Y.IsZero && Z.IsZero;

        public Real SqrMagnitude => X * X + Y * Y + Z * Z;

        public Real Magnitude => Real.Sqrt(SqrMagnitude);

        public Vector3 Normalized
        {
            get
            {
                Real length = Magnitude;
                return length == Real.Zero ? Zero : this / length;
            }
        }

        public Real Dot(Vector3 other) => Dot(this, other);

        // Long enough to normalize: the squared length does not round to zero.
        public bool LongEnough() => SqrMagnitude.RawValue > 0;


        // Turned a quarter counter-clockwise about the vertical axis, in the ground plane.
        public Vector3 Perpendicular() => new Vector3(-Z, Real.Zero, X);

        public Vector3 ClampMagnitude(Real maxLength)
        {
            Real sqrLength = SqrMagnitude;
            return sqrLength > maxLength * maxLength ? this * (maxLength / Real.Sqrt(sqrLength)) : this;
        }

        public int GetChecksum() => (X.GetChecksum() * 31 + Y.GetChecksum()) * 31 + Z.GetChecksum();

        public static Real Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        // A ground offset (x, z) moves a position along the ground.
        public static Vector3 operator +(Vector3 a, Vector2 b) => new Vector3(a.X + b.X, a.Y, a.Z + b.Y);

        // A ground point (x, z) at height 0, and a position's ground point.
        public static implicit operator Vector3(Vector2 ground) => new Vector3(ground, Real.Zero);

        public static explicit operator Vector2(Vector3 position) => new Vector2(position.X, position.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, Real b) => new Vector3(a.X * b, a.Y * b, a.Z * b);
        public static Vector3 operator *(Real a, Vector3 b) => b * a;
        public static Vector3 operator /(Vector3 a, Real b) => new Vector3(a.X / b, a.Y / b, a.Z / b);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public bool Equals(Vector3 other) => this == other;

        public override bool Equals(object obj) => obj is Vector3 other && this == other;

        // The same on every machine and in every run (unlike HashCode.Combine): checkpoints key
        // units by it across sessions.
        public override int GetHashCode() => Carbon.Core.Checksum.Combine(X.GetHashCode(), Y.GetHashCode(), Z.GetHashCode());

        public override string ToString() => $"({X}, {Y}, {Z})";

        public static Vector3 Normalize(Vector3 value) => value.Normalized;
    }
}
