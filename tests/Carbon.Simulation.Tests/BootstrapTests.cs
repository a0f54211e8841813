using System;
using Carbon.Core.Entities;
using Carbon.Simulation;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Starts a session through the example host and looks at what the beginning created.
    [Collection(ExampleHostCollection.Name)]
    public class BootstrapTests
    {
        [Fact]
        public void TheStartCreatesTheSlotsCommanderOnItsTeamAndItsStartUnitWithItsInitializersComponents()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            try
            {
                Entity<Sim> commander = host.Controller.LocalSimCommander;
                Commander<Sim> commanderComponent = commander.GetComponent<Commander<Sim>>();
                Assert.NotNull(commanderComponent);
                Assert.Equal("Player", commanderComponent.PlayerName);
                Assert.Equal("Team 1", commanderComponent.Team.TeamName);

                var units = new System.Collections.Generic.List<Entity<Sim>>();
                foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AggroComponent>())
                {
                    units.Add(entity);
                }
                Entity<Sim> unit = Assert.Single(units);
                Assert.Equal("Scout", unit.DebugLabel);
                Assert.Equal(commander, unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity);
                Assert.Equal(8 + 2, (int)unit.GetComponent<Position3DModel>().Position.X);
            }
            finally
            {
                // The tick thread ends with the session's end command before the host tears down.
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }
            Assert.Contains(nameof(GameStartEvent), host.EventsSeen);
        }
    }

    [CollectionDefinition(Name)]
    public class ExampleHostCollection
    {
        public const string Name = "Example host sessions";
    }
}
