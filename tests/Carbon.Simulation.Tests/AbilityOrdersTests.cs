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
    // Sessions of the example host whose scout takes ability orders: the data gets an
    // AbilityOrdersAttributes element on the scout and a plain ability.
    [Collection(ExampleHostCollection.Name)]
    public class AbilityOrdersTests
    {
        // Runs its step on the simulation's thread when the controller executes it.
        private sealed class RunCommand : SimCommandBase<RunCommand>
        {
            public Action<Sim.Simulation> Step;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public override void Execute(SimulationBase sim)
            {
                Step((Sim.Simulation)sim);
                Done.Set();
            }
            public override bool ValidateSim(EntitySystem<Sim> againstEntities) => true;
            public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap) => true;
            protected override int OnGetChecksum() => 0;
            protected override void OnWrite(BinaryStreamWriter writer) { }
            protected override void OnRead(BinaryStreamReader reader) { }
        }

        private static string WriteData(int maxQueuedOrders)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "abilityorders-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            var data = JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "game.json"))).AsArray();
            foreach (JsonNode entry in data)
            {
                if ((string)entry["type"] == "EntityBlueprint" && (string)entry["name"] == "Scout")
                {
                    entry["ElementsArray"].AsArray().Add(22);
                }
            }
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityOrdersAttributes"", ""id"": 22, ""name"": ""Scout orders"", ""ActivationStage"": ""Instantiation"", ""MaxNumberOfQueuedOrders"": " + maxQueuedOrders + " }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 40, ""name"": ""Step"" }"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "game.json"), data.ToJsonString());
            return folder;
        }

        private static ExampleHost StartHost(int maxQueuedOrders)
        {
            string dataFolder = WriteData(maxQueuedOrders);
            var host = new ExampleHost(dataFolder);
            System.IO.Directory.Delete(dataFolder, true);
            host.Start();
            return host;
        }

        private static void Run(ExampleHost host, Action<Sim.Simulation> step)
        {
            var command = new RunCommand { Step = step };
            host.Controller.ScheduleCommand(command);
            Assert.True(command.Done.Wait(TimeSpan.FromSeconds(10)));
        }

        // A later command runs after at least one full step of the processors.
        private static void NextStep(ExampleHost host) => Run(host, sim => { });

        private static void End(ExampleHost host)
        {
            host.Controller.ScheduleCommand(new SimCommandEnd());
            host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
            host.Stop();
        }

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
        public void AnAbilityCommandBecomesTheUnitsActiveOrderAndACancelRemovesIt()
        {
            ExampleHost host = StartHost(maxQueuedOrders: 2);
            try
            {
                Entity<Sim> commander = host.Controller.LocalSimCommander;
                Entity<Sim> scout = Scout(host);
                AbilityAttributes step = host.Database.GetObject<AbilityAttributes>("Step");
                var createdIDs = new ConcurrentQueue<int>();
                var outcomes = new ConcurrentQueue<AbilityOrderFulfillmentStatus>();

                Run(host, sim => Enqueue(sim, commander, step, scout, OrderQueueOption.Enqueue, createdIDs, outcomes));
                NextStep(host);

                AbilityOrdersComponent orders = scout.GetComponent<AbilityOrdersComponent>();
                AbilityOrder active = Assert.Single(orders.ActiveOrderStack.ToArray());
                Assert.Same(step, active.Ability);
                Assert.Equal(commander, active.IssuingCommander);
                Assert.Equal(scout, Assert.Single(active.IssuedToEntities.ToArray()));
                Assert.Equal(Assert.Single(createdIDs), active.AbilityOrderID.Value);
                Assert.Empty(orders.OrderQueue.ToArray());
                Assert.Equal(AbilityOrdersExecutionState.ExecutingAbilityOrder, orders.ExecutionState);

                Run(host, sim => CancelAbilityOrderAction.Execute(scout, step, AbilityOrderStatusFilter.Active | AbilityOrderStatusFilter.Queued, false, sim));
                NextStep(host);

                Assert.Empty(orders.ActiveOrderStack.ToArray());
                Assert.Empty(orders.OrderQueue.ToArray());
                Assert.Equal(AbilityOrdersExecutionState.ExecutingAutomaticGoal, orders.ExecutionState);
                Assert.Equal(AbilityOrderFulfillmentStatus.Interrupted, Assert.Single(outcomes));
            }
            finally
            {
                End(host);
            }
        }

        [Fact]
        public void AFullQueueRefusesAnOrderAndClearAndEnqueueReplacesTheQueuedOrdersButNotTheActiveOne()
        {
            ExampleHost host = StartHost(maxQueuedOrders: 2);
            try
            {
                Entity<Sim> commander = host.Controller.LocalSimCommander;
                Entity<Sim> scout = Scout(host);
                AbilityAttributes step = host.Database.GetObject<AbilityAttributes>("Step");
                var createdIDs = new ConcurrentQueue<int>();
                var outcomes = new ConcurrentQueue<AbilityOrderFulfillmentStatus>();

                // The first order starts; two wait behind it and a fourth finds no room.
                Run(host, sim => Enqueue(sim, commander, step, scout, OrderQueueOption.Enqueue, createdIDs, outcomes));
                NextStep(host);
                Run(host, sim =>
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

                Run(host, sim => Enqueue(sim, commander, step, scout, OrderQueueOption.ClearAndEnqueue, createdIDs, outcomes));
                NextStep(host);

                ids = createdIDs.ToArray();
                Assert.Equal(ids[0], Assert.Single(orders.ActiveOrderStack.ToArray()).AbilityOrderID.Value);
                Assert.Equal(ids[3], Assert.Single(orders.OrderQueue.ToArray()).AbilityOrderID.Value);
                Assert.Equal(new[] { AbilityOrderFulfillmentStatus.Interrupted, AbilityOrderFulfillmentStatus.Interrupted }, outcomes.ToArray());
            }
            finally
            {
                End(host);
            }
        }
    }
}
