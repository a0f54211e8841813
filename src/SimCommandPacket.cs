using System;
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Wire form of a frame's commands: their count, then per command its type name, its place in
    /// the frame (CommandOrder and the issuing slot's hash, by which every peer sorts the frame)
    /// and its own Write. Read makes each command anew from its type.
    /// </summary>
    internal static class SimCommandPacket
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Write(BinaryStreamWriter writer, Span<SimCommandBase> commands)
        {
            writer.WriteInt32(commands.Length);
            foreach (SimCommandBase command in commands)
            {
                writer.WriteString(command.CommandType.FullName);
                writer.WriteInt32(command.CommandOrder);
                writer.WriteByte(command.OriginatingPlayerSlotNetworkHash);
                command.Write(writer);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase[] Read(BinaryStreamReader reader)
        {
            var commands = new SimCommandBase[reader.ReadInt32()];
            for (int i = 0; i < commands.Length; ++i)
            {
                Type type = typeof(SimCommandPacket).Assembly.GetType(reader.ReadString(), true);
                commands[i] = (SimCommandBase)Activator.CreateInstance(type, true);
                commands[i].CommandOrder = reader.ReadInt32();
                commands[i].OriginatingPlayerSlotNetworkHash = reader.ReadByte();
                commands[i].Read(reader);
            }
            return commands;
        }
    }
}
