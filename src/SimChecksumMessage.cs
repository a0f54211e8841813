/*
 * Network message that pairs a checksum with the simulation frame it belongs to, sent with
 * reliable delivery. ConstructMessage gives the factory an empty instance. Read then fills that
 * instance in the same order Write emits the data: base fields first, then the frame, then the
 * checksum as an int.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;
using Carbon.Network;

namespace Carbon.Simulation
{
	public class SimChecksumMessage : SimMessageBase
	{
		public int CheckSum;
		public SimFrameNumber ForFrame;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Message ConstructMessage(BinaryStreamReader reader)
		{
			return new SimChecksumMessage();
		}

		public override DatagramDeliveryRequirement DeliveryRequirement
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return DatagramDeliveryRequirement.Reliable; }
		}

		public override Carbon.Network.MessageType UniqueType
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return SimMessageTypes.SimChecksumMessage; }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Write(BinaryStreamWriter writer)
		{
			base.Write(writer);
			// Read must mirror this order field for field. Reordering either side would misread
			// every field after the change.
			this.ForFrame.Serialize(writer);
			writer.WriteInt(this.CheckSum);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override void Read(BinaryStreamReader reader)
		{
			base.Read(reader);
			this.ForFrame = SimFrameNumber.Deserialize(reader);
			this.CheckSum = reader.ReadInt();
		}		
	}
}
