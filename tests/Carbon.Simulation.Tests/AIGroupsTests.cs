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
    // The AI commander's workers, groups and infrastructure in a session of the example host over
    // the shipped data with a second player slot of type AI (as in AICommandersTests): slot 1
    // starts at (40, 40) on team 2 with the AI's harvest start (a worker that harvests ore and
    // runs the soldier tree, the commander's depot, an ore node of 4 ore), and the game plays the
    // data's AI, which harvests with the "Harvest" ability.
    [Collection(ExampleHostCollection.Name)]
    public class AIGroupsTests
    {
        private const int kMaxFrames = 150;

        private static string WriteData(Action<JsonArray> change = null)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aig-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var data = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "game.json"))).AsArray();
            data[0]["PlayerLoadouts"].AsArray().Add(JsonNode.Parse(
                @"{ ""SlotID"": 1, ""Name"": ""Bot"", ""PlayerType"": ""AI"", ""Roster"": { ""Commander"": { ""ItemID"": 10, ""ItemLevel"": 0 } } }"));
            data[2]["StartLocations"].AsArray().Add(JsonNode.Parse(
                @"{ ""MapLocation"": { ""X"": 40, ""Y"": 40 }, ""Orientation"": ""West"", ""Team"": 5603, ""Loadout"": 7303 }"));
            data[1]["AIAttributes"] = 6300;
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

        private static Real Ore(Sim.Simulation sim, Entity<Sim> entity)
        {
            return StoreHelper<Sim>.GetInventoryForEntity(entity, sim.AttributeDB.GetObject<InventoryAttributes>("Ore")).CurrentAmount;
        }

        // Nobody orders the AI's worker: the AI commander takes the ore node its depot is closest
        // to as its resource node and sends its idle worker there with its harvesting ability; the
        // worker carries the node's ore (2 a trip) to the depot, and the AI commander's store
        // grows until the node is empty.
        [Fact]
        public void TheAICommandersWorkerHarvestsANodeAndItsStoreGrows()
        {
            ExampleHost host = StartSession();
            try
            {
                Entity<Sim> worker = default;
                Entity<Sim> node = default;
                Real store = -1;
                SessionSteps.Run(host, sim =>
                {
                    Entity<Sim> commander = AICommander(sim);
                    worker = With<HarvesterSimComponent>(sim).Single(unit => unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity == commander);
                    node = Assert.Single(With<ResourceNodeComponent<Sim>>(sim));
                    AIResourceNode resourceNode = Assert.Single(commander.GetComponent<AIHarvestingComponent>().ResourceNodes);
                    Assert.Equal(node, resourceNode.ResourceNode);
                    Assert.Contains(worker, resourceNode.AssignedWorkers);
                    store = Ore(sim, commander);
                }, untilNextFrame: true);
                Assert.Equal(0, store);

                for (int i = 0; i < kMaxFrames && store < 4; ++i)
                {
                    SessionSteps.Run(host, sim => store = Ore(sim, AICommander(sim)), untilNextFrame: true);
                }
                Assert.Equal(4, store);
                SessionSteps.Run(host, sim => Assert.Equal(0, Ore(sim, node)), untilNextFrame: true);
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }
    }
}
