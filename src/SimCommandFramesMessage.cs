/*
 * Defines a network message carrying per-frame command payloads as raw byte arrays keyed by sim
 * frame number, plus the frame up to which frames are contiguous. Write and Read share one layout:
 * ContiguousTo, an unsigned 64-bit entry count, then for each entry its frame number, an int byte
 * length and the bytes. ContiguityView is not part of that layout; Read rebuilds it from the
 * received frames.
 */
using System.Collections.Generic;
using System.Text;
using Carbon.Core.IO.Streams;
using Carbon.Core.Logging;
using Carbon.Network;
using Carbon.Core;
using System.Runtime.CompilerServices;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    //  SimCommandFramesMessage is only used on the server side as they go out binary encoded
    //  The SimCommand goes through it's serialization pipeline once. It is then written
    //  repeatedly for all clients that need to receive it

    public class SimCommandFramesMessage : SimMessageBase
    {
        public SimFrameNumber ContiguousTo = SimFrameNumber.Zero;
        /// <summary>
        /// Bit view of which frames in the base class's contiguity window have commands; within
        /// this class only Read sets it.
        /// </summary>
        public ulong ContiguityView;
        public Dictionary<SimFrameNumber, byte[]> CommandFrames;

        /// <summary>
        /// Factory for incoming messages: builds an empty instance and fills it from the reader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Message ConstructMessage(BinaryStreamReader reader)
        {
            SimCommandFramesMessage command_frames = new SimCommandFramesMessage();
            command_frames.Read(reader);
            return command_frames;
        }

        public override MessageType UniqueType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SimMessageTypes.SimCommandFramesMessage;
            }
        }
        public override DatagramTenancyAttribute DeliveryTenancy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return DatagramTenancyAttribute.RechableDatagramTenancy;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(BinaryStreamWriter writer)
        {
            ContiguousTo.Write(writer);
            // Needs CommandFrames to be set. Entries go out in the dictionary's enumeration order,
            // which Read does not depend on.
            ulong command_frame_count = (ulong)CommandFrames.Count;
            writer.WriteUlong(ref command_frame_count);

            foreach (var kvp in CommandFrames)
            {
                kvp.Key.Write(writer);
                int command_length = kvp.Value.Length;
                writer.WriteInt(ref command_length);
                writer.WriteBytes(kvp.Value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Read(BinaryStreamReader reader)
        {
            // Everything is parsed into locals and assigned to the fields only after the last
            // entry, so a read that throws partway leaves the previous fields untouched.
            SimFrameNumber contiguous_to = new SimFrameNumber();
            contiguous_to.Read(reader);
            ulong command_frame_count = reader.ReadULong();

            Dictionary<SimFrameNumber, byte[]> command_frames = new Dictionary<SimFrameNumber, byte[]>();
            for (ulong i = 0; i < command_frame_count; ++i)
            {
                SimFrameNumber command_frame = new SimFrameNumber();
                command_frame.Read(reader);

                int command_length = reader.ReadInt();

                byte[] new_bytes = new byte[command_length];
                reader.ReadBytes(command_length, new_bytes);
                // Dictionary.Add throws if the same frame number appears twice in the stream.
                command_frames.Add(command_frame, new_bytes);
            }

            ContiguousTo = contiguous_to;
            CommandFrames = command_frames;
            // The view is reset, then SetBitInView(true) is called for each frame in the window
            // from FirstFrameInMaskContiguity to LastFrameInMaskContiguity that has an entry.
            ContiguityView = 0;

            for (SimFrameNumber frame = FirstFrameInMaskContiguity; frame <= LastFrameInMaskContiguity; frame++)
            {
                if (CommandFrames.ContainsKey(frame))
                {
                    SetBitInView(true);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(base.ToString());

            if (CommandFrames != null)
            {
                builder.Append(string.Format("[SimFrameMessage] Start: {0}, End: {1}\n", ContiguousTo, SimFrameNumber.None));

                foreach (var kvp in CommandFrames)
                {
                    // Each payload is deserialized only to report its command type, so this
                    // logging costs a full decode per frame.
                    builder.Append(string.Format("[SimFrameMessage] Frame {0}: CommandsContainer '{1}' byte length {2}\n", kvp.Key, SimCommandBase.Deserialize(kvp.Value).GetType(), kvp.Value.Length));
                }
            }

            return builder.ToString();
        }
    }
}
