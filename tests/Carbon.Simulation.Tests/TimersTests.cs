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
    public class TimersTests
    {
        [Fact]
        public void StartedTimersOfAnEntityGainOneTickPerStep() => SessionSteps.InSession(host =>
        {
            Timer moving = null;
            Timer attacking = null;
            Real tick = Real.Zero;
            Real startTime = Real.Zero;
            SessionSteps.Run(host, sim =>
            {
                tick = sim.Settings.DeltaTime;

                Entity<Sim> commander = host.Controller.LocalSimCommander;
                TimerComponent<Sim> timers = TimerHelper<Sim>.GetOrAddTimerComponent(commander);
                moving = TimerHelper<Sim>.ReserveAndRegisterTimer(commander, timers, TimerType.TimeMoving);
                attacking = TimerHelper<Sim>.ReserveAndRegisterTimer(commander, timers, TimerType.TimeAttacking);
                moving.Start();
                startTime = moving.Time;
            });

            SessionSteps.Run(host, sim =>
            {
                // The session's own steps have advanced it by whole ticks since.
                Assert.True(moving.Time > startTime);
                Assert.Equal(Real.Zero, moving.Time % tick);
                Assert.Equal(Real.Zero, attacking.Time);
            });
        });
    }
}
