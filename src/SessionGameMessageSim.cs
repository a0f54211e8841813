using System;
using System.IO;
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;
using Carbon.Network;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// One frame of a player's commands as the controller sends it to its peers: the frame, how many
    /// of the commands are the sender's own, and the commands packed as a SimCommandPacket in Data.
    /// IsResend marks a frame sent again after a peer asked for it.
    /// </summary>
    public sealed class SessionGameMessageSim : SimMessageBase
    {
        public bool IsResend;
        public byte LocalCommandCount;
        public uint AbsoluteFrame;
        public byte[] Data = Array.Empty<byte>();

        public SessionGameMessageSim()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SessionGameMessageSim(bool isResend, byte localCommandCount, uint absoluteFrame, Span<SimCommandBase> commands)
        {
            IsResend = isResend;
            LocalCommandCount = localCommandCount;
            AbsoluteFrame = absoluteFrame;
            using var stream = new MemoryStream();
            SimCommandPacket.Write(new BinaryStreamWriter(stream), commands);
            Data = stream.ToArray();
        }

        /// <summary>
        /// A new empty message; Read fills it in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Message ConstructMessage(BinaryStreamReader reader)
        {
            return new SessionGameMessageSim();
        }

        public override MessageType UniqueType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SimMessageTypes.SessionGameMessageSim; }
        }

        /// <summary>
        /// The message carries the sender's input of its frame; the session counts the frame as
        /// received from the sender once the message is handled.
        /// </summary>
        public override uint InputFrame
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return AbsoluteFrame; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetPacketSize() => Data.Length;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(BinaryStreamWriter writer)
        {
            writer.WriteBoolean(IsResend);
            writer.WriteByte(LocalCommandCount);
            writer.WriteUInt32(AbsoluteFrame);
            writer.WriteInt32(Data.Length);
            writer.WriteBytes(Data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Read(BinaryStreamReader reader)
        {
            IsResend = reader.ReadBoolean();
            LocalCommandCount = reader.ReadByte();
            AbsoluteFrame = reader.ReadUInt32();
            Data = new byte[reader.ReadInt32()];
            reader.ReadBytes(Data, 0, Data.Length);
        }
    }
}
