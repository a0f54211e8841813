/*
 * Network message carrying an array of simulation commands for one frame. On the wire it holds the
 * base fields, the frame, a one-byte count, and then, for each command, a one-byte type tag
 * followed by that command's own data. Read rebuilds each command by reading its tag, asking
 * SimCommands for a command of that type, and letting the command deserialize its own data.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;
using Carbon.Network;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
	/// <summary>
	/// A message containing a sequence of commands for the simulation.
	/// </summary>
	public class SimCommandsMessage : SimMessageBase
	{
		private SimFrameNumber m_forFrame;
		private SimCommandBase[] m_commands;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Message ConstructMessage(BinaryStreamReader reader)
		{
			return new SimCommandsMessage();
		}

		public override Carbon.Network.MessageType UniqueType
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return SimMessageTypes.SimCommandsMessage; }
		}

		public override DatagramDeliveryRequirement DeliveryRequirement
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return DatagramDeliveryRequirement.Reliable; }
		}

		public SimFrameNumber ForFrame
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_forFrame; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private set { m_forFrame = value; }
		}

		public SimCommandBase[] Commands
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_commands; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private set { m_commands = value; }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Write(BinaryStreamWriter writer)
		{
			base.Write(writer);

			this.ForFrame.Serialize(writer);
			var commands = this.Commands;
			// The count goes out as a single byte, the same width Read takes back and widens to
			// int before reading the entries.
			writer.WriteByte((byte)commands.Length);
			for (int i = 0; i < commands.Length; i++)
			{
				// The type tag comes before each command's payload because Read needs it to choose
				// which command object to create before it can deserialize the rest.
				writer.WriteByte((byte)commands[i].Type);
				commands[i].Serialize(writer);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Read(BinaryStreamReader reader)
		{
			base.Read(reader);

			// Read simframetick
			this.ForFrame = SimFrameNumber.Deserialize(reader);

			// Read actual ticks
			var length = (int)reader.ReadByte();
			// A fresh array sized from the count replaces any earlier Commands. A count of zero
			// gives an empty array and the loop reads nothing more.
			m_commands = new SimCommandBase[length];
			for (int i = 0; i < length; i++)
			{
				// Cache the command type as we need need to serialize it first
				var commandType = (CommandType)reader.ReadByte();
				var command = SimCommands.GetCommand(commandType);
				command.Deserialize(reader);
				m_commands[i] = command;
			}
		}

		/// <summary>
		/// Converts this message into a string.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override string ToString()
		{
			return $"Commands @ [{m_forFrame}] Count: [{m_commands.Length}]";
		}
	}
}
