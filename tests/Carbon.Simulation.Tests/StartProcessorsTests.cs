/*
 * Starts an example host on the shipped data folder and schedules a probe command that creates an
 * entity and posts a despawn request for it. After shutdown, the test checks that the entity was
 * alive right after the request and gone once the session had processed later frames. The
 * collection defined here is shared with SuspensionTests, so sessions from the two classes run one
 * at a time.
 */
using System;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;

namespace Carbon.Simulation.Tests
{
    // A session owns process-wide statics (component IDs, pools): it runs alone.
    [CollectionDefinition(nameof(StartProcessorsTests), DisableParallelization = true)]
    public class StartProcessorsCollection
    {
    }

    [Collection(nameof(StartProcessorsTests))]
    public class StartProcessorsTests
    {
        // On its frame the command makes an entity and asks for its despawn; the joined
        // DespawnProcessor carries the despawn out when the processors run, later in that frame.
        private sealed class DespawnProbeCommand : ProbeCommand
        {
            /// <summary>
            /// Both fields are written during the probe's Run and asserted only after the host has
            /// stopped.
            /// </summary>
            public Entity<Sim> Probe;
            public bool AliveAfterRequest;

            protected override void Run(Sim.Simulation sim)
            {
                Probe = sim.MakeEntity("probe");
                sim.Post(TriggerEntityDespawnEvent.GetEvent(Probe));
                // Reading IsAlive right after Post shows that the request alone does not despawn
                // the entity.
                AliveAfterRequest = Probe.IsAlive;
            }
        }

        [Fact]
        public void RunningSessionDespawnsARequestedEntityThroughItsProcessors()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            var probe = new DespawnProbeCommand();
            host.Start();
            try
            {
                // Waiting until frame 2 ensures the session is advancing before the probe is
                // scheduled.
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, TimeSpan.FromSeconds(10)));
                Assert.True(host.Controller.ScheduleCommand(probe));
                Assert.True(host.WaitUntil(() => probe.Executed, TimeSpan.FromSeconds(10)));
                Assert.Null(probe.Failure);
                // Waiting for a frame past the current one gives the processors time to act on the
                // probe's frame.
                uint frame = host.Frames.LastProcessedSimFrame.Absolute;
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute > frame, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }

            Assert.True(probe.AliveAfterRequest);
            Assert.False(probe.Probe.IsAlive);
        }
    }
}
