/*
 * Network message naming a dropped player and the simulation frame of the drop, sent with reliable
 * delivery. The factory builds an empty instance through ConstructMessage. Write sends the base
 * fields, then the player ID, then the frame, and Read takes them back in that same order.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;
using Carbon.Network;

namespace Carbon.Simulation
{
	public class SimPlayerDropMessage : SimMessageBase
	{
		/// <summary>
		/// Outside code cannot set these values; they are filled only by Read.
		/// </summary>
		private NetworkPlayerID m_droppedPlayerID;
		private SimFrameNumber m_droppedSimFrame;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Message ConstructMessage(BinaryStreamReader reader)
		{
			return new SimPlayerDropMessage();
		}

		public override DatagramDeliveryRequirement DeliveryRequirement
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return DatagramDeliveryRequirement.Reliable; }
		}

		public override Carbon.Network.MessageType UniqueType
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return SimMessageTypes.SimPlayerDropMessage; }
		}

		public NetworkPlayerID DroppedPlayerID
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_droppedPlayerID; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private set { m_droppedPlayerID = value; }
		}

		public SimFrameNumber DroppedSimFrame
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return m_droppedSimFrame; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private set { m_droppedSimFrame = value; }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Write(BinaryStreamWriter writer)
		{
			base.Write(writer);

			DroppedPlayerID.Serialize(writer);
			DroppedSimFrame.Serialize(writer);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Read(BinaryStreamReader reader)
		{
			base.Read(reader);

			// The player ID is filled in place by calling its own Deserialize on the backing
			// field. The frame, by contrast, comes back from a static Deserialize and is assigned
			// through the property.
			m_droppedPlayerID.Deserialize(reader);
			DroppedSimFrame = SimFrameNumber.Deserialize(reader);
		}
	}
}
