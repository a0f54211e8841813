using System;
using System.Threading;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Services;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // TimerProcessor in a session of the example host: each step advances the started timers of
    // every entity with a timer component by the session's tick length.
    [Collection(ExampleHostCollection.Name)]
    public class Q3ProcessorTests
    {
        private sealed class NoRecord : IConsistencyRecord
        {
            public void BeginSection(Name sectionName) { }
            public void EndSection(Name sectionName) { }
            public void AddElement(Name name, int value) { }
            public void NoOp(Name name) { }
        }

        private sealed class RunCommand : SimCommandBase<RunCommand>
        {
            public Action<Sim.Simulation> Step;
            public Exception Failure;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public override void Execute(SimulationBase sim)
            {
                try
                {
                    Step((Sim.Simulation)sim);
                }
                catch (Exception e)
                {
                    Failure = e;
                }
                Done.Set();
            }
            public override bool ValidateSim(EntitySystem<Sim> againstEntities) => true;
            public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap) => true;
            protected override int OnGetChecksum() => 0;
            protected override void OnWrite(BinaryStreamWriter writer) { }
            protected override void OnRead(BinaryStreamReader reader) { }
        }

        private static void Run(ExampleHost host, Action<Sim.Simulation> step)
        {
            var command = new RunCommand { Step = step };
            Assert.True(host.Controller.ScheduleCommand(command));
            Assert.True(command.Done.Wait(TimeSpan.FromSeconds(10)));
            Assert.Null(command.Failure);
        }

        [Fact]
        public void StartedTimersOfAnEntityGainOneTickPerStep()
        {
            ExampleHost host = PlayerCommandsTests.StartSession();
            try
            {
                Timer moving = null;
                Timer attacking = null;
                Real tick = Real.Zero;
                Real startTime = Real.Zero;
                TimerProcessor processor = null;
                Run(host, sim =>
                {
                    tick = sim.Settings.DeltaTime;

                    // The session does not run the processor yet (the lead joins it); then this
                    // test runs one of its own over the simulation.
                    if (!sim.ComponentPools.TryGetPool(out Carbon.Core.Pooling.StackPool<TimerComponent<Sim>> _))
                    {
                        processor = new TimerProcessor();
                        ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                        processor.OnInitialize(sim);
                    }

                    Entity<Sim> commander = host.Controller.LocalSimCommander;
                    TimerComponent<Sim> timers = TimerHelper<Sim>.GetOrAddTimerComponent(commander);
                    moving = TimerHelper<Sim>.ReserveAndRegisterTimer(commander, timers, TimerType.TimeMoving);
                    attacking = TimerHelper<Sim>.ReserveAndRegisterTimer(commander, timers, TimerType.TimeAttacking);
                    moving.Start();
                    startTime = moving.Time;

                    if (processor != null)
                    {
                        processor.Process(sim, new NoRecord());
                        processor.Process(sim, new NoRecord());
                        Assert.Equal(tick + tick, moving.Time);
                    }
                });

                Run(host, sim =>
                {
                    try
                    {
                        // Joined, the session's own steps have advanced it by whole ticks since.
                        Assert.True(moving.Time > startTime);
                        Assert.Equal(Real.Zero, moving.Time % tick);
                        Assert.Equal(Real.Zero, attacking.Time);
                    }
                    finally
                    {
                        processor?.OnShutdown(sim);
                    }
                });
            }
            finally
            {
                PlayerCommandsTests.EndSession(host);
            }
        }
    }
}
