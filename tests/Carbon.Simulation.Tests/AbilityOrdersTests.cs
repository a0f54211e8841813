using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Sessions of the example host whose scout takes ability orders (its AbilityOrdersAttributes
    // in the data, with the queue size of the test) and has a plain ability whose cast lasts
    // past the test, so its order stays active.
    [Collection(ExampleHostCollection.Name)]
    public class AbilityOrdersTests
    {
        private static string WriteData(int maxQueuedOrders) => SessionSteps.WriteData(data =>
        {
            foreach (JsonNode entry in data)
            {
                if ((string)entry["type"] == "AbilityOrdersAttributes" && (string)entry["name"] == "Scout orders")
                {
                    entry["MaxNumberOfQueuedOrders"] = maxQueuedOrders;
                }
                if ((string)entry["type"] == "AbilityCollectionAttributes" && (string)entry["name"] == "Scout abilities")
                {
                    entry["AbilitiesCollection"][0]["AbilityForLifetimeStageEntryArray"].AsArray().Add(JsonNode.Parse(@"{ ""Ability"": 40 }"));
                }
            }
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 40, ""name"": ""Step"", ""CastTime"": 1000 }"));
        });

        private static ExampleHost StartHost(int maxQueuedOrders)
        {
            string dataFolder = WriteData(maxQueuedOrders);
            var host = new ExampleHost(dataFolder);
            System.IO.Directory.Delete(dataFolder, true);
            host.Start();
            return host;
        }

        // A later command runs after at least one full step of the processors.
        private static void NextStep(ExampleHost host) => SessionSteps.Run(host, sim => { });

        private static Entity<Sim> Scout(ExampleHost host)
        {
            var units = new List<Entity<Sim>>();
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AbilityOrdersComponent>())
            {
                units.Add(entity);
            }
            return Assert.Single(units);
        }

        private static void Enqueue(Sim.Simulation sim, Entity<Sim> commander, AbilityAttributes ability, Entity<Sim> caster, OrderQueueOption option,
                                    ConcurrentQueue<int> createdIDs, ConcurrentQueue<AbilityOrderFulfillmentStatus> outcomes)
        {
            sim.Post(EnqueueAbilityOrderEvent.GetEvent(commander, ability, caster, new Collection<Target<Sim>>(), option,
                (status, _) => outcomes.Enqueue(status),
                order => createdIDs.Enqueue(order.AbilityOrderID.Value)));
        }

        [Fact]
        public void AnAbilityCommandBecomesTheUnitsActiveOrderAndACancelRemovesIt() => SessionSteps.InSession(StartHost(maxQueuedOrders: 2), host =>
        {
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Entity<Sim> scout = Scout(host);
            AbilityAttributes step = host.Database.GetObject<AbilityAttributes>("Step");
            var createdIDs = new ConcurrentQueue<int>();
            var outcomes = new ConcurrentQueue<AbilityOrderFulfillmentStatus>();

            SessionSteps.Run(host, sim => Enqueue(sim, commander, step, scout, OrderQueueOption.Enqueue, createdIDs, outcomes));
            NextStep(host);

            AbilityOrdersComponent orders = scout.GetComponent<AbilityOrdersComponent>();
            AbilityOrder active = Assert.Single(orders.ActiveOrderStack.ToArray());
            Assert.Same(step, active.Ability);
            Assert.Equal(commander, active.IssuingCommander);
            Assert.Equal(scout, Assert.Single(active.IssuedToEntities.ToArray()));
            Assert.Equal(Assert.Single(createdIDs), active.AbilityOrderID.Value);
            Assert.Empty(orders.OrderQueue.ToArray());
            Assert.Equal(AbilityOrdersExecutionState.ExecutingAbilityOrder, orders.ExecutionState);

            SessionSteps.Run(host, sim => CancelAbilityOrderAction.Execute(scout, step, AbilityOrderStatusFilter.Active | AbilityOrderStatusFilter.Queued, false, sim));
            NextStep(host);

            Assert.Empty(orders.ActiveOrderStack.ToArray());
            Assert.Empty(orders.OrderQueue.ToArray());
            Assert.Equal(AbilityOrdersExecutionState.ExecutingAutomaticGoal, orders.ExecutionState);
            Assert.Equal(AbilityOrderFulfillmentStatus.Interrupted, Assert.Single(outcomes));
        });

        [Fact]
        public void AFullQueueRefusesAnOrderAndClearAndEnqueueReplacesTheQueuedOrdersButNotTheActiveOne() => SessionSteps.InSession(StartHost(maxQueuedOrders: 2), host =>
        {
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Entity<Sim> scout = Scout(host);
            AbilityAttributes step = host.Database.GetObject<AbilityAttributes>("Step");
            var createdIDs = new ConcurrentQueue<int>();
            var outcomes = new ConcurrentQueue<AbilityOrderFulfillmentStatus>();

            // The first order starts; two wait behind it and a fourth finds no room.
            SessionSteps.Run(host, sim => Enqueue(sim, commander, step, scout, OrderQueueOption.Enqueue, createdIDs, outcomes));
            NextStep(host);
            SessionSteps.Run(host, sim =>
            {
                for (int i = 0; i < 3; ++i)
                {
                    Enqueue(sim, commander, step, scout, OrderQueueOption.Enqueue, createdIDs, outcomes);
                }
            });
            NextStep(host);

            AbilityOrdersComponent orders = scout.GetComponent<AbilityOrdersComponent>();
            int[] ids = createdIDs.ToArray();
            Assert.Equal(3, ids.Length);
            Assert.Equal(ids[0], Assert.Single(orders.ActiveOrderStack.ToArray()).AbilityOrderID.Value);
            Assert.Equal(new[] { ids[1], ids[2] }, Array.ConvertAll(orders.OrderQueue.ToArray(), o => o.AbilityOrderID.Value));
            Assert.Empty(outcomes);

            SessionSteps.Run(host, sim => Enqueue(sim, commander, step, scout, OrderQueueOption.ClearAndEnqueue, createdIDs, outcomes));
            NextStep(host);

            ids = createdIDs.ToArray();
            Assert.Equal(ids[0], Assert.Single(orders.ActiveOrderStack.ToArray()).AbilityOrderID.Value);
            Assert.Equal(ids[3], Assert.Single(orders.OrderQueue.ToArray()).AbilityOrderID.Value);
            Assert.Equal(new[] { AbilityOrderFulfillmentStatus.Interrupted, AbilityOrderFulfillmentStatus.Interrupted }, outcomes.ToArray());
        });
    }
}
