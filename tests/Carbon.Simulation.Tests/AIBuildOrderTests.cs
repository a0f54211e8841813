using System;
using System.Collections.Concurrent;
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
    // The AI's build order in a session of the example host over the shipped data with a second
    // player slot of type AI: slot 1 starts at (40, 40) with the "AI base" loadout (a Barracks at
    // (43, 40)), and the game plays the data's AI, whose build order has one rule: "Train Scout"
    // (10 supplies from the commander's store, 1 s at the Barracks).
    [Collection(ExampleHostCollection.Name)]
    public class AIBuildOrderTests
    {
        private const int kFrames = 40;

        private static ExampleHost StartSession(int startingSupplies) => SessionSteps.StartChangedSession(data =>
        {
            SessionSteps.AddAISlot(data, 7401);
            data[1]["AIAttributes"] = 6300;
            JsonNode store = data.First(e => (int?)e["id"] == 5506);
            store["Inventories"][0]["StartingAmount"] = startingSupplies;
        }, 2);

        private static Entity<Sim> AICommander(Sim.Simulation sim)
        {
            foreach (Entity<Sim> commander in sim.EntitySystem.Query().HasAll<Commander<Sim>>())
            {
                if (commander.GetComponent<Commander<Sim>>().PlayerType == PlayerType.AI)
                {
                    return commander;
                }
            }
            return Entity<Sim>.None;
        }

        // Runs the frames and gives the "Train Scout" orders the AI commander issued, the scouts
        // produced for it and its supplies.
        private static (int Orders, int Produced, Real Supplies) Play(int startingSupplies)
        {
            ExampleHost host = StartSession(startingSupplies);
            var produced = new ConcurrentQueue<EntityProducedEvent>();
            var orders = new ConcurrentQueue<Entity<Sim>>();
            host.Controller.SimEventSystem.AddHandler<EntityProducedEvent>(e => produced.Enqueue(e.Clone()));
            host.Controller.SimEventSystem.AddHandler<EnqueueAbilityOrderEvent>(e =>
            {
                if (e.Ability?.Name == "Train Scout")
                {
                    orders.Enqueue(e.IssuingCommander);
                }
            });
            try
            {
                SessionSteps.Steps(host, kFrames);
                int count = 0;
                Real supplies = Real.Zero;
                Entity<Sim> commander = Entity<Sim>.None;
                SessionSteps.Run(host, sim =>
                {
                    commander = AICommander(sim);
                    InventoryAttributes suppliesAttributes = sim.AttributeDB.GetObject<InventoryAttributes>("Supplies");
                    supplies = StoreHelper<Sim>.GetInventoryForEntity(commander, suppliesAttributes).CurrentAmount;
                    count = produced.Count(e => e.Blueprint.Name == "Scout" && e.Producer.IsValid
                        && CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(e.Producer) == commander
                        && CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(e.ProducedEntity) == commander);
                }, untilNextFrame: true);
                return (orders.Count(c => c == commander), count, supplies);
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        // With 10 supplies the build order orders "Train Scout" at the AI's Barracks once: the cost
        // is taken and a scout appears for the AI commander; with the store empty, the rule, due
        // again each second, orders nothing more.
        [Fact]
        public void TheAIsBuildOrderProducesAUnitWhenItsStoreCanPay()
        {
            (int orders, int produced, Real supplies) = Play(10);
            Assert.Equal(1, orders);
            Assert.Equal(1, produced);
            Assert.Equal(Real.Zero, supplies);
        }

        // With 9 supplies the build order orders nothing: nothing is taken and no scout appears.
        [Fact]
        public void TheAIsBuildOrderOrdersNothingWhenItsStoreCannotPay()
        {
            (int orders, int produced, Real supplies) = Play(9);
            Assert.Equal(0, orders);
            Assert.Equal(0, produced);
            Assert.Equal((Real)9, supplies);
        }
    }
}
