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
        [Fact]
        public void StartedTimersOfAnEntityGainOneTickPerStep()
        {
            ExampleHost host = SessionSteps.StartSession();
            try
            {
                Timer moving = null;
                Timer attacking = null;
                Real tick = Real.Zero;
                Real startTime = Real.Zero;
                TimerProcessor processor = null;
                SessionSteps.Run(host, sim =>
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

                SessionSteps.Run(host, sim =>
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
                SessionSteps.EndSession(host);
            }
        }
    }
}
