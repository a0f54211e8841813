// Stands in for the absent engine: the identity of a level spline.
using System;

namespace Carbon.Core.Data
{
    public struct SplineID : IEquatable<SplineID>
    {
        public static readonly SplineID None = new SplineID(0);
        public static readonly SplineID Unspecified = new SplineID(-1);

        public int Value;

        public SplineID(int value)
        {
            Value = value;
        }

        public bool Equals(SplineID other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SplineID other && Equals(other);
        public override int GetHashCode() => Value;
    }
}
