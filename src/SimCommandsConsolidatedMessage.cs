/*
 * Defines a network message carrying already-decoded commands per sim frame, keyed by frame
 * number, together with a contiguity frame. Unlike the raw byte variant, each entry is written as
 * a command count followed by every command's own serialized form. Write and Read must keep the
 * same order: ContiguousTo, an unsigned 64-bit frame count, then per frame its number, command
 * count and commands.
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
    public class SimCommandsConsolidatedMessage : SimMessageBase
    {
        public SimFrameNumber ContiguousTo;
        public ulong Arg;
        public Dictionary<SimFrameNumber, SimCommandBase[]> CommandFrames;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Message ConstructMessage(BinaryStreamReader reader)
        {
            SimCommandsConsolidatedMessage command_frames = new SimCommandsConsolidatedMessage();
            command_frames.Read(reader);
            return command_frames;
        }

        public override MessageType UniqueType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SimMessageTypes.SimCommandFramesConsolidatedMessage;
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

        /// <summary>
        /// Requires CommandFrames to be set and every array element to be non-null, since each
        /// command's Write is called in turn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(BinaryStreamWriter writer)
        {
            ContiguousTo.Write(writer);
            ulong command_frame_count = (ulong)CommandFrames.Count;
            writer.WriteUlong(ref command_frame_count);

            foreach (var kvp in CommandFrames)
            {
                kvp.Key.Write(writer);
                int command_count = kvp.Value.Length;
                writer.WriteInt(ref command_count);

                foreach (var command in kvp.Value)
                {
                    command.Write(writer);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Read(BinaryStreamReader reader)
        {
            // Parsed into locals and assigned at the end, so a failed read leaves the old fields
            // in place; a repeated frame number makes Dictionary.Add throw.
            SimFrameNumber contiguous_to = new SimFrameNumber();
            contiguous_to.Read(reader);
            ulong command_frame_count = reader.ReadULong();

            Dictionary<SimFrameNumber, SimCommandBase[]> command_frames = new Dictionary<SimFrameNumber, SimCommandBase[]>();
            for (ulong i = 0; i < command_frame_count; ++i)
            {
                SimFrameNumber command_frame = new SimFrameNumber();
                command_frame.Read(reader);
                int command_count = reader.ReadInt();
                // The size comes straight from the stream; a count of zero gives that frame an
                // empty array.
                SimCommandBase[] commands = new SimCommandBase[command_count];

                for (int c = 0; c < command_count; ++c)
                {
                    // Every command is rebuilt as a plain SimCommandBase instance and filled by
                    // its own Read.
                    SimCommandBase cmd_container = new SimCommandBase();
                    cmd_container.Read(reader);
                    commands[c] = cmd_container;
                }

                command_frames.Add(command_frame, commands);
            }

            ContiguousTo = contiguous_to;
            CommandFrames = command_frames;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(base.ToString());

            if (CommandFrames != null)
            {
                builder.Append(string.Format("[SimFrameMessage]\n"));

                // Prints one line per frame, with an entry for each command in that frame.
                foreach (var kvp in CommandFrames)
                {
                    builder.Append(string.Format("[SimFrameMessage] Frame {0}:", kvp.Key));
                    foreach (var cmd in kvp.Value)
                    {
                        builder.Append(string.Format("CommandsContainer '{0}' byte length {1}", cmd.GetType(), cmd.GetType()));
                    }
                    builder.Append("\n");
                }
            }

            return builder.ToString();
        }
    }
}
