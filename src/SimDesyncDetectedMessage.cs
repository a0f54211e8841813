/*
 * Defines a reliably delivered network message naming the sim frame at which a desync was
 * detected; that frame number is its only payload.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.IO.Streams;
using Carbon.Network;

namespace Carbon.Simulation
{
    public class SimDesyncDetectedMessage : SimMessageBase
    {
        private SimFrameNumber mForFrame;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Message ConstructMessage(BinaryStreamReader reader)
        {
            SimDesyncDetectedMessage server_desync_message = new SimDesyncDetectedMessage();
            server_desync_message.Read(reader);
            return server_desync_message;
        }

        public override MessageType UniqueType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SimMessageTypes.SimDesyncDetectedMessage; }
        }

        public override DatagramDeliveryRequirement DeliveryRequirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return DatagramDeliveryRequirement.Reliable;
            }
        }

        public SimFrameNumber ForFrame
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mForFrame; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mForFrame = value; }
        }

        /// <summary>
        /// Only the frame number is written, so both ends must agree on SimFrameNumber's own
        /// layout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(BinaryStreamWriter writer)
        {
            ForFrame.Write(writer);
        }

        /// <summary>
        /// Replaces the stored frame with a fresh value read from the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Read(BinaryStreamReader reader)
        {
            mForFrame = new SimFrameNumber();
            mForFrame.Read(reader);
        }
    }
}
