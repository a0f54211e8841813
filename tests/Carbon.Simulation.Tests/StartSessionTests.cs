/*
 * Starts an example host, waits until three frames have been processed, schedules SimCommandEnd,
 * and waits for the threads to be told to exit. After Stop, it checks that a GameStartEvent was
 * among the events the host saw.
 */
using System;
using Carbon.Simulation;
using CarbonSimulationExample;
using Xunit;

namespace Carbon.Simulation.Tests
{
    // Starts a session through the example host.
    [Collection(ExampleHostCollection.Name)]
    public class StartSessionTests
    {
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
            // This is checked only after Stop, once the session is no longer recording events.
            Assert.Contains(nameof(GameStartEvent), host.EventsSeen);
        }
    }
}
