/*
 * Network message carrying a player's pan-rig X and Z position and a removed flag. Write and Read
 * must keep the same field order: base fields, then X and Z as 64-bit fixed-point values converted
 * from float, then the boolean. ConstructMessage builds a placeholder instance and fills it
 * through Read.
 */
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Network;

namespace Carbon.Simulation
{
    public class PresPlayerViewportMessage : SessionGameMessageBase
    {
        public float PanRigPositionX { get; private set; }
        public float PanRigPositionZ { get; private set; }
        public bool IsRemoved { get; private set; }

        /// <summary>
        /// Factory method, which can be used to create a message of this type.
        /// Mapped to a particular <see cref="MessageType"/> inside <see cref="SessionGameMessageBase.MessageTypeFactoryMap"/>.
        /// </summary>
        public static Message ConstructMessage(BinaryStreamReader reader)
        {
            // The constructor arguments are placeholders; Read overwrites X, Z and IsRemoved from
            // the stream.
            var message = new PresPlayerViewportMessage(0, 0, false, 0);
            message.Read(reader);
            return message;
        }

        public PresPlayerViewportMessage(float x, float z, bool isRemoved, ulong groupID) :
            base(groupID)
        {
            PanRigPositionX = x;
            PanRigPositionZ = z;
            IsRemoved = isRemoved;
        }

        public override void Write(BinaryStreamWriter writer)
        {
            base.Write(writer);
            writer.WriteFixed64(Core.Numerics.Q64.Real.UnsafeFromFloat(PanRigPositionX));
            writer.WriteFixed64(Core.Numerics.Q64.Real.UnsafeFromFloat(PanRigPositionZ));
            writer.WriteBoolean(IsRemoved);
        }

        public override void Read(BinaryStreamReader reader)
        {
            base.Read(reader);
            PanRigPositionX = Core.Numerics.Q64.Real.UnsafeFloatValue(reader.ReadFixed64());
            PanRigPositionZ = Core.Numerics.Q64.Real.UnsafeFloatValue(reader.ReadFixed64());
            IsRemoved = reader.ReadBoolean();
        }

        public override MessageType UniqueType
        {
            // The message type used when mapping this message to its factory.
            get { return MessageType.PresPlayerViewport; }
        }
    }
}
