// Stands in for the absent engine: a typed integer identity.
using System;

namespace Carbon.Core
{
    public interface IHasID
    {
    }

    public struct ID<T> : IEquatable<ID<T>>, IComparable<ID<T>>
    {
        public static readonly ID<T> None = new ID<T>(0);
        public static readonly ID<T> kInvalid = new ID<T>(-1);

        public ID(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public bool IsValid() => Value > 0;

        public int Checksum => Value;

        public int GetChecksum() => Value;

        public bool Equals(ID<T> other) => Value == other.Value;

        public override bool Equals(object obj) => obj is ID<T> other && Equals(other);

        public override int GetHashCode() => Value;

        public int CompareTo(ID<T> other) => Value.CompareTo(other.Value);

        public override string ToString() => Value.ToString();

        public static bool operator ==(ID<T> a, ID<T> b) => a.Value == b.Value;

        public static bool operator !=(ID<T> a, ID<T> b) => a.Value != b.Value;

        public static explicit operator int(ID<T> id) => id.Value;

        // The object the id names; not part of equality or the checksum.
        public T mObject;
    }

    public class IDGenerator
    {
        private uint mCurrent;

        public uint CurrentValue => mCurrent;

        public uint NextID() => ++mCurrent;

        public virtual void Shutdown()
        {
            mCurrent = 0;
        }
    }

    public class UniqueRangedIDGenerator : IDGenerator
    {
        public int Min { get; private set; }

        public int Max { get; private set; }

        public void Initialize(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
