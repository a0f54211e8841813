/*
 * Registers three simulation message constructors with a NetworkMessageFactory and serializes a
 * checksum message. The test then checks that deserializing gives back the same type with the same
 * frame and checksum, and not one of the other registered messages.
 */
using System;
using Carbon.Network;
using Carbon.Simulation;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class StartTests
    {
        [Fact]
        public void ChecksumMessageReadsBackAsItselfAmongOtherSimMessages()
        {
            var factory = new NetworkMessageFactory();
            factory.RegisterMessageType(SimPlayerDropMessage.ConstructMessage);
            factory.RegisterMessageType(SimChecksumMessage.ConstructMessage);
            factory.RegisterMessageType(SimDesyncDetectedMessage.ConstructMessage);

            // A negative checksum and a nonzero frame would expose a lost sign or a dropped field.
            var sent = new SimChecksumMessage { ForFrame = new SimFrameNumber(42), CheckSum = -12345 };
            var received = factory.Deserialize(NetworkMessageFactory.Serialize(sent));

            var checksumMessage = Assert.IsType<SimChecksumMessage>(received);
            Assert.Equal(42u, checksumMessage.ForFrame.Value);
            Assert.Equal(-12345, checksumMessage.CheckSum);
        }
    }
}
