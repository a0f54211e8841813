// Stands in for the absent engine: the identity of a player in a network session.
using System;
using Carbon.Core.IO.Streams;

namespace Carbon.Network
{
    public struct NetworkPlayerID : IEquatable<NetworkPlayerID>
    {
        private ulong mValue;

        public NetworkPlayerID(ulong value)
        {
            mValue = value;
        }

        public static readonly NetworkPlayerID kInvalidID = default;
        public static readonly NetworkPlayerID Invalid = default;
        public static readonly NetworkPlayerID Nobody = new NetworkPlayerID(ulong.MaxValue);

        public bool IsValid() => mValue != 0 && mValue != ulong.MaxValue;

        public void Serialize(BinaryStreamWriter writer) => writer.WriteUlong(ref mValue);

        public void Deserialize(BinaryStreamReader reader) => mValue = reader.ReadULong();

        public bool Equals(NetworkPlayerID other) => mValue == other.mValue;
        public override bool Equals(object obj) => obj is NetworkPlayerID other && Equals(other);
        public override int GetHashCode() => mValue.GetHashCode();
        public static bool operator ==(NetworkPlayerID a, NetworkPlayerID b) => a.mValue == b.mValue;
        public static bool operator !=(NetworkPlayerID a, NetworkPlayerID b) => a.mValue != b.mValue;
        public override string ToString() => "Player " + mValue;
    }
}
