// Stands in for the absent engine: a network message that writes its fields to bytes and reads them back.
using System;
using Carbon.Core.IO.Streams;

namespace Carbon.Network
{
    public struct MessageType : IEquatable<MessageType>
    {
        public readonly ushort Value;

        public MessageType(ushort value)
        {
            Value = value;
        }

        public static readonly MessageType PresPlayerViewport = new MessageType(1);

        public bool Equals(MessageType other) => Value == other.Value;
        public override bool Equals(object obj) => obj is MessageType other && Equals(other);
        public override int GetHashCode() => Value;
        public override string ToString() => "MessageType " + Value;
    }

    public enum DatagramDeliveryRequirement
    {
        Unreliable,
        Reliable
    }

    // A value, not an attribute use: a message says whether a newer copy replaces an older one in flight.
    public sealed class DatagramTenancyAttribute : Attribute
    {
        public static readonly DatagramTenancyAttribute Unique = new DatagramTenancyAttribute();
        public static readonly DatagramTenancyAttribute RechableDatagramTenancy = new DatagramTenancyAttribute();
    }

    public delegate Message MessageConstructor(BinaryStreamReader reader);

    public abstract class Message
    {
        public abstract MessageType UniqueType { get; }

        public virtual DatagramDeliveryRequirement DeliveryRequirement => DatagramDeliveryRequirement.Reliable;

        public virtual DatagramTenancyAttribute DeliveryTenancy => DatagramTenancyAttribute.Unique;

        public virtual void Write(BinaryStreamWriter writer)
        {
        }

        public virtual void Read(BinaryStreamReader reader)
        {
        }
    }

    public abstract class SessionGameMessageBase : Message
    {
        protected SessionGameMessageBase()
        {
        }

        protected SessionGameMessageBase(ulong groupID)
        {
            GroupID = groupID;
        }

        public ulong GroupID { get; }

        // The simulation frame whose input the message carries, which a lock-step session counts as
        // received from its sender once the message is handled; 0 for a message of no frame.
        public virtual uint InputFrame => 0;
    }
}
