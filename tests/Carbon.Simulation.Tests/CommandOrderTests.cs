/*
 * Starts the example host and waits until the simulation has processed frame 2. It then schedules
 * one command for eight frames ahead and two for now, and checks the order they ran in and the
 * frames they ran on. Each command records its label and frame in a concurrent queue, because
 * commands run on the simulation thread while the test thread waits.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Carbon.Core.Entities;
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
        [Fact]
        public void ScheduledCommandsRunOnTheirTargetFrameAndInIssueOrderWithinAFrame()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            try
            {
                // Waiting past frame 2 makes sure frames are advancing before a target frame is
                // worked out from the last processed one.
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, TimeSpan.FromSeconds(10)));
                // For example, if the last processed frame is 3, the late command targets frame
                // 11.
                uint target = host.Frames.LastProcessedSimFrame.Absolute + 8;
                // Each command notes the frame it runs on: the order the controller's command buffer keeps.
                var notes = new ConcurrentQueue<(string Label, uint Frame)>();
                StepCommand NoteFrame(string label) => new StepCommand { Step = sim => notes.Enqueue((label, sim.SimHead.Absolute)) };
                StepCommand late = NoteFrame("late");
                late.TargetFrame = target;
                // The late command is issued first, so the assertions show that the target frame,
                // not issue order, decides when it runs.
                host.Controller.ScheduleCommand(late);
                host.Controller.ScheduleCommand(NoteFrame("first now"));
                host.Controller.ScheduleCommand(NoteFrame("second now"));
                Assert.True(host.WaitUntil(() => notes.Count == 3, TimeSpan.FromSeconds(10)));

                var runs = notes.ToArray();
                // The two commands without a target frame run in the order they were issued, ahead
                // of the late one.
                Assert.Equal(new[] { "first now", "second now", "late" }, runs.Select(r => r.Label));
                Assert.True(runs[0].Frame < target);
                Assert.Equal(target, runs[2].Frame);
                host.Controller.ScheduleCommand(new SimCommandEnd());
                // Here the end of the thread is asserted, unlike in the bootstrap tests; Stop
                // still runs in the finally block.
                Assert.True(host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
