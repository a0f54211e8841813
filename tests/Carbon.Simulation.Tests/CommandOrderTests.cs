using System;
using System.Collections.Concurrent;
using System.Linq;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

// Sessions share the simulation's static pools, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Carbon.Simulation.Tests
{
    public class CommandOrderTests
    {
        // Notes the frame it runs on; a probe for the order the controller's command buffer keeps.
        private sealed class NoteFrameCommand : SimCommandBase<NoteFrameCommand>
        {
            public static readonly ConcurrentQueue<(string Label, uint Frame)> sRuns = new ConcurrentQueue<(string, uint)>();
            public string Label;

            public override void Execute(SimulationBase sim) => sRuns.Enqueue((Label, ((Sim.Simulation)sim).SimHead.Absolute));
            public override bool ValidateSim(EntitySystem<Sim> againstEntities) => true;
            public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap) => true;
            protected override int OnGetChecksum() => 0;
            protected override void OnWrite(BinaryStreamWriter writer) { }
            protected override void OnRead(BinaryStreamReader reader) { }
        }

        [Fact]
        public void ScheduledCommandsRunOnTheirTargetFrameAndInIssueOrderWithinAFrame()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            try
            {
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, TimeSpan.FromSeconds(10)));
                uint target = host.Frames.LastProcessedSimFrame.Absolute + 8;
                host.Controller.ScheduleCommand(new NoteFrameCommand { Label = "late", TargetFrame = target });
                host.Controller.ScheduleCommand(new NoteFrameCommand { Label = "first now" });
                host.Controller.ScheduleCommand(new NoteFrameCommand { Label = "second now" });
                Assert.True(host.WaitUntil(() => NoteFrameCommand.sRuns.Count == 3, TimeSpan.FromSeconds(10)));

                var runs = NoteFrameCommand.sRuns.ToArray();
                Assert.Equal(new[] { "first now", "second now", "late" }, runs.Select(r => r.Label));
                Assert.True(runs[0].Frame < target);
                Assert.Equal(target, runs[2].Frame);
                host.Controller.ScheduleCommand(new SimCommandEnd());
                Assert.True(host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
