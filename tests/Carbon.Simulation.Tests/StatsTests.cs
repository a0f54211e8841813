using System;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The simulation's stats service counts what its stat data tracks, and the stats processor
    // turns the counts into samples for the host's buffers each step.
    [Collection(ExampleHostCollection.Name)]
    public class StatsTests
    {
        [Fact]
        public void AFinishedConstructionOfTheStartUnitIsCountedForItsCommandersSlot()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            try
            {
                Entity<Sim> unit = Entity<Sim>.None;
                foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AggroComponent>())
                {
                    unit = entity;
                }
                var stat = host.Database.GetObject<EntitiesConstructedCountStatAttributes>("Entities constructed");
                var buffer = (PerPlayerStatBuffer)host.StatBuffers.GetBufferForStat(stat.ID);

                // No built processor finishes constructions yet: the event is posted as one would.
                ((IEventSystem)host.Controller.SimEventSystem).Post(ConstructionFinishedEvent.GetEvent(unit));

                PerPlayerStatSample sample = default;
                Assert.True(host.WaitUntil(() => buffer.Dequeue(out sample), TimeSpan.FromSeconds(10)));
                Assert.Equal(0, sample.PlayerSlotIndex);
                Assert.Equal(Real.One, sample.Value);
            }
            finally
            {
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }
        }
    }
}
