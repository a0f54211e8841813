// Stands in for the absent engine: the id that keys a game data entry.
using System;
using Carbon.Core.IO.Streams;

namespace Carbon.Attributes
{
    public readonly struct Suid : IEquatable<Suid>, IComparable<Suid>
    {
        public static readonly Suid Empty = default;
        public static readonly Suid Zero = default;
        public static readonly Suid Invalid = default;
        public static readonly Suid kNone = default;
        public static readonly Suid kEmptyId = default;
        public static readonly Suid kInvalidSuidValue = default;

        public Suid(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        public uint ToUInt32() => Value;

        public int Hash => GetHashCode();

        public void Write(BinaryStreamWriter writer) => writer.WriteUInt32(Value);

        public static Suid Read(BinaryStreamReader reader) => new Suid(reader.ReadUInt32());

        public bool Equals(Suid other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Suid other && Equals(other);

        public override int GetHashCode() => (int)Value;

        public int CompareTo(Suid other) => Value.CompareTo(other.Value);

        public override string ToString() => Value.ToString();

        public static bool operator ==(Suid a, Suid b) => a.Value == b.Value;

        public static bool operator !=(Suid a, Suid b) => a.Value != b.Value;
    }
}
