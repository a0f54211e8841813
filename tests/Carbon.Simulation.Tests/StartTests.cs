using System;
using Carbon.Network;
using Carbon.Simulation;
using CarbonSimulationExample;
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

            var sent = new SimChecksumMessage { ForFrame = new SimFrameNumber(42), CheckSum = -12345 };
            var received = factory.Deserialize(NetworkMessageFactory.Serialize(sent));

            var checksumMessage = Assert.IsType<SimChecksumMessage>(received);
            Assert.Equal(42u, checksumMessage.ForFrame.Value);
            Assert.Equal(-12345, checksumMessage.CheckSum);
        }

        [Fact]
        public void LocalSessionAdvancesFramesAndExecutesTheScheduledEndCommand()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            try
            {
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 3, TimeSpan.FromSeconds(10)));
                Assert.True(host.Controller.ScheduleCommand(new SimCommandEnd()));
                Assert.True(host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                host.Stop();
            }
            Assert.Contains(nameof(GameStartEvent), host.EventsSeen);
        }
    }
}
