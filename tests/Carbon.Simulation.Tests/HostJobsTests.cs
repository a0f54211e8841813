/*
 * Tests the host's controller jobs through a live example host: commander swaps routed to the
 * player slot manager, tick reports, pausing during a pending game over, the consistency record
 * history and its command log, and replay write and read-back. Each test starts its own host and
 * ends it in finally with an end command, a wait for thread exit and Stop. Handlers run on the
 * simulation thread, so results cross to the test thread through concurrent queues and are
 * asserted after the wait.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The host's jobs beside running the session, each through a session of the example host or
    // the project class the host calls.
    [Collection(ExampleHostCollection.Name)]
    public class HostJobsTests
    {
        /// <summary>
        /// Upper bound for every wait on the simulation thread.
        /// </summary>
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);

        private static ExampleHost StartHost()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            return host;
        }

        /// <summary>
        /// Schedules the end command, waits until the controller's threads should exit, then stops
        /// the host; used in every finally.
        /// </summary>
        private static void End(ExampleHost host)
        {
            host.Controller.ScheduleCommand(new SimCommandEnd());
            host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, kTimeout);
            host.Stop();
        }

        [Fact]
        public void TheSlotZeroCommanderArmsASwapThatRunsWithTheNextFrameThroughThePlayerSlotManager()
        {
            ExampleHost host = StartHost();
            try
            {
                var swaps = new ConcurrentQueue<int>();
                // Registered from the test thread; the queue takes values raised on the simulation
                // thread.
                host.Controller.SimEventSystem.AddHandler<SlotCommanderSwappedEvent>(e => swaps.Enqueue(e.NewSlot));
                Entity<Sim> commander = host.Controller.LocalSimCommander;
                Assert.Equal(commander, host.Slots.LocalControlEntity);
                // The first frame takes no commands, so the swap is asked for once it has run.
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, kTimeout));

                ((ICommandScheduler)host.Controller).RequestSwapCommander(commander, commander);
                // An empty step gives the next frame a command; the expected swap happens with
                // that frame.
                host.Controller.ScheduleCommand(new StepCommand { Step = sim => { } });
                Assert.True(host.WaitUntil(() => swaps.Count == 1, kTimeout));
                // The local commander ends up in player slot 0 after swapping with itself.
                Assert.Equal(0, host.Slots.GetPlayerSlotByControlEntity(commander));
            }
            finally
            {
                End(host);
            }
        }

        [Fact]
        public void EveryTickIsReportedToThePresentationWithARisingFrame()
        {
            ExampleHost host = StartHost();
            var ticks = new ConcurrentQueue<(SimControllerResultType Result, uint Frame)>();
            try
            {
                // Records each tick's result and absolute frame; three ticks are enough to see the
                // frame rise.
                host.Controller.Ticked += (result, frame) => ticks.Enqueue((result, frame.Absolute));
                Assert.True(host.WaitUntil(() => ticks.Count >= 3, kTimeout));
            }
            finally
            {
                End(host);
            }
            (SimControllerResultType Result, uint Frame)[] seen = ticks.ToArray();
            Assert.Equal(SimControllerResultType.OK, seen[0].Result);
            Assert.True(seen[2].Frame > seen[0].Frame);
        }

        [Fact]
        public void WhileAGameOverIsPendingAPauseHoldsTheFramesUntilTheHostLiftsIt()
        {
            ExampleHost host = StartHost();
            var delays = new ConcurrentQueue<int>();
            try
            {
                Entity<Sim> commander = host.Controller.LocalSimCommander;
                host.Controller.ScheduleCommand(new StepCommand
                {
                    Step = sim =>
                    {
                        var rank = new Collection<Entity<Sim>>();
                        rank.Add(commander);
                        // Activation is given 20; the test then expects the request's Delay to
                        // read 15.
                        sim.GameOverRequest.Activate(rank, 20);
                        delays.Enqueue((int)sim.GameOverRequest.Delay);
                    }
                });
                Assert.True(host.WaitUntil(() => delays.Count == 1, kTimeout));
                Assert.Equal(15, delays.ToArray()[0]);

                // The first sleep lets a frame already under way finish before the frame number is
                // read; the second checks that none follow.
                host.Controller.Paused = true;
                System.Threading.Thread.Sleep(100);
                uint pausedAt = host.Frames.LastProcessedSimFrame.Absolute;
                System.Threading.Thread.Sleep(300);
                Assert.Equal(pausedAt, host.Frames.LastProcessedSimFrame.Absolute);
                Assert.True(host.Controller.Paused);
            }
            finally
            {
                // The pause is lifted before ending so the session is not left paused.
                host.Controller.Paused = false;
                End(host);
            }
        }

        [Fact]
        public void TheConsistencyHistoryKeepsARecordOfEveryFrameAndLogsTheExecutedCommands()
        {
            ExampleHost host = StartHost();
            var seen = new ConcurrentQueue<(uint Frame, int Records, string State)>();
            try
            {
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 3, kTimeout));
                // An empty step first, so that the recording step below runs after a frame that
                // already logged an executed command.
                host.Controller.ScheduleCommand(new StepCommand { Step = sim => { } });
                host.Controller.ScheduleCommand(new StepCommand
                {
                    Step = sim => seen.Enqueue((sim.SimHead.Absolute, sim.ConsistencyRecordStore.Length, sim.ConsistencyRecordStore.Debug_EmitSelfState()))
                });
                Assert.True(host.WaitUntil(() => seen.Count == 1, kTimeout));
            }
            finally
            {
                End(host);
            }
            (uint frame, int records, string state) = seen.ToArray()[0];
            // The commands run before their frame steps: every frame before it (from frame 1) left
            // its record.
            Assert.Equal((int)frame - 1, records);
            // The state dump must log an executed command whose name contains ProbeCommand.
            Assert.Matches($"executed .*{nameof(ProbeCommand)}", state);
        }

        [Fact]
        public void AReplayWrittenFrameByFrameReadsBackItsFramesChecksumsAndCommands()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            // A unique temporary file, deleted in finally.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "hostjobs-" + Guid.NewGuid().ToString("N") + ".rply");
            try
            {
                // The naming delegate ignores the attempt number and always gives the same file.
                var replay = new Replay(attempt => file);
                replay.BeginWrite(SimulationBaseSettings.Create(host.Database), host.Database.GetEntry<LevelAttributes>(null));
                Assert.True(replay.IsWriting);
                var commands = new Collection<SimCommandBase>();
                commands.Add(new SimCommandEnd());
                // Frame 4 is written with checksum 1234 and one end command.
                Assert.True(replay.WriteCommandsForFrame(SimFrameNumber.FromAbsolute(4), 1234, commands));
                replay.EndWrite();

                // The ended recording names its file; loading it reads the header and the frames.
                string name = replay.Header.Name;
                Replay loaded = replay;
                loaded.LoadFromFile();
                Assert.Equal(name, loaded.Header.Name);
                var read = new Collection<SimCommandBase>();
                // Frame 3 has no record, so the read returns 0.
                Assert.Equal(0, loaded.ReadCommandsForNextFrame(SimFrameNumber.FromAbsolute(3), read).Value);
                // Returns frame 4's checksum and fills read with its single command.
                Assert.Equal(1234, loaded.ReadCommandsForNextFrame(SimFrameNumber.FromAbsolute(4), read).Value);
                Assert.IsType<SimCommandEnd>(Assert.Single(read));
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
