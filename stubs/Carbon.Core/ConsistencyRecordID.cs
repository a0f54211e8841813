// Stands in for the absent engine: the id of a frame's consistency record; the default names no record.
using System;

namespace Carbon.Core
{
    public struct ConsistencyRecordID : IEquatable<ConsistencyRecordID>
    {
        public uint Value;

        public ConsistencyRecordID(uint value)
        {
            Value = value;
        }

        public bool Equals(ConsistencyRecordID other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ConsistencyRecordID other && Equals(other);
        public override int GetHashCode() => (int)Value;
        public static bool operator ==(ConsistencyRecordID a, ConsistencyRecordID b) => a.Value == b.Value;
        public static bool operator !=(ConsistencyRecordID a, ConsistencyRecordID b) => a.Value != b.Value;
    }
}
