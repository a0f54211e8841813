/*
 * Sends a viewport message through a LocalSession and takes it back off the session's Loopback
 * queue. A factory that knows only that message type deserializes it, and the test checks the
 * fields and that exactly one message was queued.
 */
using Carbon.Core.MP;
using Carbon.Network;
using Carbon.Simulation;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class NetioTests
    {
        [Fact]
        public void ViewportMessageSentToPeersReadsBackEqual()
        {
            var session = new LocalSession();
            session.SendGameMessage(new PresPlayerViewportMessage(12.5f, -3.25f, true, 7));

            var factory = new NetworkMessageFactory();
            factory.RegisterMessageType(PresPlayerViewportMessage.ConstructMessage);
            var received = (PresPlayerViewportMessage)factory.Deserialize(session.Loopback.Dequeue());

            Assert.Equal(12.5f, received.PanRigPositionX);
            Assert.Equal(-3.25f, received.PanRigPositionZ);
            Assert.True(received.IsRemoved);
            Assert.Empty(session.Loopback);
        }
    }
}
