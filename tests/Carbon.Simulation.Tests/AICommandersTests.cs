using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // AI commanders in a session of the example host over the shipped data with a second player
    // slot of type AI: slot 1 starts at (40, 40) on team 2 with the AI's start loadout.
    [Collection(ExampleHostCollection.Name)]
    public class AICommandersTests
    {
        private static string WriteData(Action<JsonArray> change = null)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ai-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var data = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "game.json"))).AsArray();
            data[0]["PlayerLoadouts"].AsArray().Add(JsonNode.Parse(
                @"{ ""SlotID"": 1, ""Name"": ""Bot"", ""PlayerType"": ""AI"", ""Roster"": { ""Commander"": { ""ItemID"": 10, ""ItemLevel"": 0 } } }"));
            data[2]["StartLocations"].AsArray().Add(JsonNode.Parse(
                @"{ ""MapLocation"": { ""X"": 40, ""Y"": 40 }, ""Orientation"": ""West"", ""Team"": 5603, ""Loadout"": 30 }"));
            change?.Invoke(data);
            File.WriteAllText(System.IO.Path.Combine(folder, "game.json"), data.ToJsonString());
            return folder;
        }

        private static ExampleHost StartSession(Action<JsonArray> change = null)
        {
            string dataFolder = WriteData(change);
            try
            {
                return SessionSteps.StartSession(dataFolder, 2);
            }
            finally
            {
                Directory.Delete(dataFolder, true);
            }
        }

        // Runs each step as a command on its own frame, each after the previous step's frame is
        // fully processed.
        private static void RunSteps(Action<JsonArray> change, params Action<Sim.Simulation>[] steps)
        {
            ExampleHost host = StartSession(change);
            try
            {
                foreach (Action<Sim.Simulation> step in steps)
                {
                    SessionSteps.Run(host, step, untilNextFrame: true);
                }
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        private static List<Entity<Sim>> With<TComponent>(Sim.Simulation sim) where TComponent : class
        {
            var entities = new List<Entity<Sim>>();
            foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<TComponent>())
            {
                entities.Add(entity);
            }
            return entities;
        }

        private static Entity<Sim> AICommander(Sim.Simulation sim)
        {
            return With<Commander<Sim>>(sim).Single(commander => commander.GetComponent<Commander<Sim>>().PlayerType == PlayerType.AI);
        }

        private static List<Entity<Sim>> UnitsOf(Sim.Simulation sim, Entity<Sim> commander)
        {
            return With<CommanderOwnership<Sim>>(sim).Where(unit => unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity == commander).ToList();
        }

        // Each commander's base defense map holds one point per unit it owns, in the cell the unit
        // stands in (cells of 16): the human's scout at (10, 8), the AI's at (42, 40).
        [Fact]
        public void EachCommandersInfluenceMapHoldsItsUnitsInfluence()
        {
            RunSteps(null, sim =>
            {
                foreach (Entity<Sim> commander in new[] { sim.LocalCommander, AICommander(sim) })
                {
                    InfluenceMap<int> map = commander.GetComponent<InfluenceMapComponent<int>>().BaseDefenseMap;
                    List<Entity<Sim>> units = UnitsOf(sim, commander);
                    Assert.NotEmpty(units);
                    Assert.Equal(units.Count, map.SumOfAllValues().Value);
                    foreach (Entity<Sim> unit in units)
                    {
                        Assert.True(map.GetValue(unit.GetComponent<PositionComponent>().Position2).Value >= 1);
                    }
                }
                Assert.Equal(1, sim.LocalCommander.GetComponent<InfluenceMapComponent<int>>().BaseDefenseMap.GetValue(new Carbon.Core.Grid.GridCellID(0, 0)).Value);
                Assert.Equal(1, AICommander(sim).GetComponent<InfluenceMapComponent<int>>().BaseDefenseMap.GetValue(new Carbon.Core.Grid.GridCellID(2, 2)).Value);
            });
        }
    }
}
