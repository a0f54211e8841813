/*
 * Starts example-host sessions and inspects what the start created: commanders with their player
 * names and teams, and units (found by their AggroComponent) with their owner and position. The
 * first test uses the shipped data. The second writes a temporary copy of that data with an AI
 * player in a second slot. Each test ends by scheduling SimCommandEnd, waiting up to ten seconds
 * for the thread-exit flag, and then stopping the host. ExampleHostCollection puts every class
 * that names it into one xUnit collection.
 */
using System;
using System.Text.Json.Nodes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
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
            // The shipped data is read from the data folder next to the test binaries.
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
                // The unit's X is the first start location's 8 plus 2, which comes to 10.
                Assert.Equal(8 + 2, (int)unit.GetComponent<Position3DModel>().Position.X);
            }
            finally
            {
                // The tick thread ends with the session's end command before the host tears down.
                host.Controller.ScheduleCommand(new SimCommandEnd());
                // The result of WaitUntil is not asserted here, so Stop still runs after the ten
                // seconds if the thread has not finished.
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }
            // Checked after Stop, so the events the host recorded during the session can still be
            // read afterwards.
            Assert.Contains(nameof(GameStartEvent), host.EventsSeen);
        }
    }

    [Collection(ExampleHostCollection.Name)]
    public class BootstrapSlotTests
    {
        // The example data with an AI player in slot 1 on a second start location and team, and
        // a placed entity of slot 1 with a script name.
        private static string WriteTwoSlotData()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every run gets its own folder
            // under the temp path.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bootstrap-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            // The code takes array entry 0 as the object holding PlayerLoadouts and entry 2 as the
            // level with StartLocations.
            var data = JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "game.json"))).AsArray();
            data[0]["PlayerLoadouts"].AsArray().Add(JsonNode.Parse(
                @"{ ""SlotID"": 1, ""Name"": ""Bot"", ""PlayerType"": ""AI"", ""Roster"": { ""Faction"": 77, ""Commander"": { ""ItemID"": 10, ""ItemLevel"": 0 } } }"));
            JsonNode level = data[2];
            // The second start location points at team 4, which is defined below as the
            // TeamAttributes named "Team 2".
            level["StartLocations"].AsArray().Add(JsonNode.Parse(
                @"{ ""MapLocation"": { ""X"": 40, ""Y"": 40 }, ""Orientation"": ""West"", ""Team"": 4, ""Loadout"": 30 }"));
            // Points the level at layer id 60, which is added below.
            level["PlacedEntitiesLayer"] = 60;
            data.Add(JsonNode.Parse(@"{ ""type"": ""TeamAttributes"", ""id"": 4, ""name"": ""Team 2"", ""TeamName"": ""Team 2"", ""TeamIndex"": 1 }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""PlaceableEntityLayer"", ""id"": 60, ""PlacedEntities"": [
                { ""CellX"": 20, ""CellY"": 30, ""Orientation"": ""North"", ""PlayerSlot"": 1, ""EntityBlueprint"": 20, ""ScriptVariableName"": ""outpost"" } ] }"));
            // Only game.json is written to the new folder.
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "game.json"), data.ToJsonString());
            return folder;
        }

        [Fact]
        public void AnAISlotGetsTheNextStartLocationsTeamAndOwnsItsStartUnitAndItsPlacedEntityAtTheCellCentre()
        {
            string dataFolder = WriteTwoSlotData();
            var host = new ExampleHost(dataFolder);
            // The folder is deleted before Start, so this test depends on the constructor having
            // already read the data.
            System.IO.Directory.Delete(dataFolder, true);
            host.Start();
            try
            {
                // Every commander is scanned and the last one typed AI is kept; if none is found,
                // ai stays Entity<Sim>.None.
                Entity<Sim> ai = Entity<Sim>.None;
                foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<Commander<Sim>>())
                {
                    if (entity.GetComponent<Commander<Sim>>().PlayerType == Carbon.Simulation.Data.PlayerType.AI)
                    {
                        ai = entity;
                    }
                }
                Assert.Equal("Team 2", ai.GetComponent<Commander<Sim>>().Team.TeamName);
                Assert.NotEqual(ai, host.Controller.LocalSimCommander);

                var aiUnitsX = new System.Collections.Generic.List<Real>();
                foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AggroComponent>())
                {
                    if (entity.GetComponent<CommanderOwnership<Sim>>().CommanderEntity == ai)
                    {
                        aiUnitsX.Add(entity.GetComponent<Position3DModel>().Position.X);
                    }
                }
                aiUnitsX.Sort();
                // 20.5 is cell X 20 plus half a cell for the placed entity. 42 is the start
                // location's X of 40 plus the same 2 seen as 8 + 2 in the first test.
                Assert.Equal(new Real[] { (Real)20.5, (Real)42 }, aiUnitsX);
            }
            finally
            {
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }
        }
    }

    [CollectionDefinition(Name)]
    public class ExampleHostCollection
    {
        /// <summary>
        /// The collection name that the session test classes pass to their Collection attribute.
        /// </summary>
        public const string Name = "Example host sessions";
    }
}
