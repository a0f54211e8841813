using System;
using System.Threading;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // A consistency record that keeps nothing, for processors stepped by hand.
    internal sealed class NoRecord : IConsistencyRecord
    {
        public void BeginSection(Name sectionName) { }
        public void EndSection(Name sectionName) { }
        public void AddElement(Name name, int value) { }
        public void NoOp(Name name) { }
    }

    // A command that runs its probe on the simulation thread, on the frame it is scheduled for;
    // what the probe throws is kept in Failure.
    internal abstract class ProbeCommand : SimCommandBase<ProbeCommand>
    {
        public volatile bool Executed;
        public Exception Failure;
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        public override void Execute(SimulationBase sim)
        {
            try
            {
                Run((Sim.Simulation)sim);
            }
            catch (Exception e)
            {
                Failure = e;
            }
            Executed = true;
            Done.Set();
        }

        protected abstract void Run(Sim.Simulation sim);

        public override bool ValidateSim(EntitySystem<Sim> againstEntities) => true;

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap) => true;

        protected override int OnGetChecksum() => 0;

        protected override void OnWrite(BinaryStreamWriter writer)
        {
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
        }
    }

    // Runs a given step on the simulation thread.
    internal sealed class StepCommand : ProbeCommand
    {
        public Action<Sim.Simulation> Step;

        protected override void Run(Sim.Simulation sim) => Step(sim);
    }

    // Sessions of the example host, and steps run in them on the simulation thread.
    internal static class SessionSteps
    {
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        // Starts a session over the data folder (null: the shipped data) and waits until the
        // given frame is processed (0: no wait).
        internal static ExampleHost StartSession(string dataFolder = null, uint firstFrame = 1)
        {
            var host = new ExampleHost(dataFolder ?? System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            if (firstFrame > 0)
            {
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= firstFrame, Timeout));
            }
            return host;
        }

        internal static void EndSession(ExampleHost host)
        {
            host.Controller.ScheduleCommand(new SimCommandEnd());
            host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, Timeout);
            // The tick thread reads the simulation once more after it signals its exit; a Stop
            // before that read tears the simulation down under it.
            Thread.Sleep(50);
            host.Stop();
        }

        // Schedules the probe and waits until it has run (and, if asked, until its frame is fully
        // processed); what it threw fails the caller.
        internal static void Run(ExampleHost host, ProbeCommand probe, bool untilNextFrame = false)
        {
            Assert.True(host.Controller.ScheduleCommand(probe));
            Assert.True(host.WaitUntil(() => probe.Executed, Timeout));
            Assert.Null(probe.Failure);
            if (untilNextFrame)
            {
                uint frame = host.Frames.LastProcessedSimFrame.Absolute;
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute > frame, Timeout));
            }
        }

        internal static void Run(ExampleHost host, Action<Sim.Simulation> step, bool untilNextFrame = false)
        {
            Run(host, new StepCommand { Step = step }, untilNextFrame);
        }

        // Starts a session, runs the probe in it and ends the session.
        internal static void RunInSession(Action<Sim.Simulation> step, uint firstFrame = 1)
        {
            RunInSession(new StepCommand { Step = step }, firstFrame);
        }

        internal static void RunInSession(ProbeCommand probe, uint firstFrame = 1)
        {
            ExampleHost host = StartSession(null, firstFrame);
            try
            {
                Run(host, probe);
            }
            finally
            {
                EndSession(host);
            }
        }

        // Starts a session and runs each step as a command on its own frame, each after the
        // previous step's frame is fully processed.
        internal static void RunSteps(uint firstFrame, params Action<Sim.Simulation>[] steps)
        {
            ExampleHost host = StartSession(null, firstFrame);
            try
            {
                foreach (Action<Sim.Simulation> step in steps)
                {
                    Run(host, step, untilNextFrame: true);
                }
            }
            finally
            {
                EndSession(host);
            }
        }
    }
}
