using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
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
    // past the test, so its order stays active, and one that casts without interrupting; the
    // last two tests order the shipped data's scout and worker through the player's command.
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
                    entry["AbilitiesCollection"][0]["AbilityForLifetimeStageEntryArray"].AsArray().Add(JsonNode.Parse(@"{ ""Ability"": 41 }"));
                }
            }
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 40, ""name"": ""Step"", ""CastTime"": 1000 }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 41, ""name"": ""Glance"", ""Flags"": ""CastWithoutInterrupting"" }"));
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
        public void AFullQueueRefusesAnOrderAndClearAndEnqueueReplacesTheActiveAndQueuedOrdersUnlessItCastsWithoutInterrupting() => SessionSteps.InSession(StartHost(maxQueuedOrders: 2), host =>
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

            // The new order stops the active one, takes the queued ones' place and starts.
            ids = createdIDs.ToArray();
            Assert.Equal(ids[3], Assert.Single(orders.ActiveOrderStack.ToArray()).AbilityOrderID.Value);
            Assert.Empty(orders.OrderQueue.ToArray());
            Assert.Equal(new[] { AbilityOrderFulfillmentStatus.Interrupted, AbilityOrderFulfillmentStatus.Interrupted, AbilityOrderFulfillmentStatus.Interrupted }, outcomes.ToArray());

            // One whose ability casts without interrupting leaves the active order running.
            SessionSteps.Run(host, sim => Enqueue(sim, commander, host.Database.GetObject<AbilityAttributes>("Glance"), scout, OrderQueueOption.ClearAndEnqueue, createdIDs, outcomes));
            NextStep(host);
            Assert.Equal(ids[3], orders.ActiveOrderStack.ToArray()[0].AbilityOrderID.Value);
            Assert.Equal(3, outcomes.Count);
        });

        // The raiders' raider (8 health, 4 a hit) stands at (16, 8), east of the scout: the scout
        // ordered to attack it closes in and fires, and a stop that replaces the attack ends it:
        // the raider, then put out of the gun's range, is neither followed nor hit again (an
        // attack would follow it wherever it goes).
        [Fact]
        public void AStopThatReplacesAnAttackEndsIt() => SessionSteps.InSession(SessionSteps.StartChangedSession(data => SessionSteps.AddSecondSlot(data, "Raiders", "AI", 16, 8, 5940)), host =>
        {
            Entity<Sim> scout = Scout(host);
            Entity<Sim> raider = Entity<Sim>.None;
            SessionSteps.Run(host, sim => raider = SessionSteps.With<EntityInitializationComponent<Sim>>(sim).Single(e => e.GetComponent<EntityInitializationComponent<Sim>>().Blueprint?.Name == "Raider"));
            var hits = new ConcurrentQueue<Real>();
            host.Controller.SimEventSystem.AddHandler<VitalTransactionCreatedEvent<Sim>>(e =>
            {
                if (e.VitalOwner == raider && e.VitalTransaction.Operator == TransactionOperator.Remove)
                {
                    hits.Enqueue(e.VitalTransaction.Amount);
                }
            });
            SessionSteps.Cast(host, "Attack", scout, Target<Sim>.Create(raider));
            Assert.True(host.WaitUntil(() => !hits.IsEmpty, SessionSteps.Timeout));

            SessionSteps.Cast(host, host.Database.GetObject<AbilityAttributes>("Stop"), new[] { scout }, new Target<Sim>[0], untilOrdered: true, OrderQueueOption.ClearAndEnqueue);
            SessionSteps.Run(host, sim => raider.GetComponent<PositionComponent>().Position3 = new Vector3(22, 0, 8));
            SessionSteps.Steps(host, 40);
            Assert.Single(hits);
            Assert.True(SessionSteps.Read(host, () => raider.IsValid && SessionSteps.Orders(scout) == 0));
        });

        // A worker at (10, 3) ordered to build a depot at the blocked point (15, 8), which it
        // cannot get within the ability's range 3 of, and then one at (10, 1): the first order
        // ends when its get-in-range goal ends short of the point, and the second builds its
        // depot.
        [Fact]
        public void AnOrderWhoseCasterCannotGetInRangeEndsAndTheNextOrderRuns() => SessionSteps.InSession(SessionSteps.StartSession(), host =>
        {
            var sites = new ConcurrentQueue<Vector2>();
            host.Controller.SimEventSystem.AddHandler<ConstructionEnqueuedEvent>(e => sites.Enqueue(PositionComponent.GetPosition2(e.QueuedEntityToConstruct)));
            Entity<Sim> worker = Entity<Sim>.None;
            SessionSteps.Run(host, sim => worker = SessionSteps.Make(sim, host.Controller.LocalSimCommander, "Worker", new Vector2(10, 3)), untilNextFrame: true);
            AbilityAttributes build = host.Database.GetObject<AbilityAttributes>("Build Depot");
            SessionSteps.Cast(host, build, new[] { worker }, new[] { Target<Sim>.Create(new Vector3(15, 0, 8)) }, untilOrdered: true);
            SessionSteps.Cast(host, build, new[] { worker }, new[] { Target<Sim>.Create(new Vector3(10, 0, 1)) }, untilOrdered: true);

            Assert.True(SessionSteps.StepUntil(host, () => SessionSteps.Orders(worker) == 0, 60));
            Assert.Equal(new Vector2(10, 1), Assert.Single(sites));
        });
    }
}
