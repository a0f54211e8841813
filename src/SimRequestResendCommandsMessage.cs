/*
 * Network message asking for the commands of one simulation frame to be sent again. Its only
 * payload after the base fields is that frame number. It keeps the reliable delivery and unique
 * tenancy inherited from SimMessageBase, and ConstructMessage gives the factory an empty instance
 * for Read to fill.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;
using Carbon.Network;

namespace Carbon.Simulation
{
	/// <summary>
	/// Requests resending commands from the parent server to the connection.
	/// </summary>
	public class SimRequestResendCommandsMessage : SimMessageBase
	{
		private SimFrameNumber m_forFrame;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Message ConstructMessage(BinaryStreamReader reader)
		{
			return new SimRequestResendCommandsMessage();
		}

		public SimFrameNumber ForFrame
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_forFrame; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private set { m_forFrame = value; }
		}

		public override Carbon.Network.MessageType UniqueType
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return SimMessageTypes.SimRequestResendCommandsMessage; }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Write(BinaryStreamWriter writer)
		{
			base.Write(writer);

			// Read takes the frame back from the same position, straight after the base fields.
			this.ForFrame.Serialize(writer);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Read(BinaryStreamReader reader)
		{
			base.Read(reader);

			// Read simframetick
			this.ForFrame = SimFrameNumber.Deserialize(reader);
		}
	}
}
