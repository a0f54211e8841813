using System;
using System.Linq;
using System.Reflection;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The economy's reports, in sessions of the example host with the shipped data: each scout
    // takes 1 population and the commander's "Population" inventory (the game's population
    // inventory) holds up to 2; the game's AI attributes name a resource report that monitors the
    // "Ore resource" tag, which the "Ore node" carries.
    [Collection(ExampleHostCollection.Name)]
    public class EconomyReportsTests
    {
        private const int kMaxFrames = 120;

        // An entity of the blueprint at the point, owned by the commander (or by nobody).
        private static Entity<Sim> Spawn(Sim.Simulation sim, string blueprintName, Entity<Sim> owner, int x, int y) =>
            SessionSteps.Make(sim, owner, blueprintName, new Vector2(x, y), sim.LocalCommander);

        private static T Service<T>(Sim.Simulation sim) where T : class
        {
            var context = (ServiceContext)typeof(Sim.Simulation).GetField("mContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim);
            return context.Get<T>();
        }

        private static Entity<Sim> StartScout(ExampleHost host)
        {
            Entity<Sim> scout = default;
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<HarvesterSimComponent>())
            {
                scout = entity;
            }
            return scout;
        }

        private static void Harvest(ExampleHost host, Entity<Sim> scout, Entity<Sim> node) => SessionSteps.Cast(host, "Harvest", scout, Target<Sim>.Create(node));

        // Steps frames until the entity holds the amount of the inventory (or the frames run out).
        private static Real StepUntilHolds(ExampleHost host, Entity<Sim> entity, InventoryAttributes inventory, Real amount)
        {
            Real held = Real.Zero;
            for (int i = 0; i < kMaxFrames && held != amount; ++i)
            {
                SessionSteps.Run(host, sim => held = StoreHelper<Sim>.GetInventoryForEntity(entity, inventory).CurrentAmount, untilNextFrame: true);
            }
            return held;
        }

        // The commander's population counts its units: the start scout takes 1, a second scout
        // made for it 2, the cap; a third finds the cap reached and the count stays there; a scout
        // of nobody counts for no commander. Units killed no longer count.
        [Fact]
        public void TheCommandersPopulationCountsItsUnitsAgainstTheCap() => SessionSteps.InSession(host =>
        {
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            var population = host.Database.GetObject<InventoryAttributes>("Population");
            Real Count()
            {
                Real amount = Real.Zero;
                SessionSteps.Run(host, sim => amount = StoreHelper<Sim>.GetInventoryForEntity(commander, population).CurrentAmount);
                return amount;
            }

            Assert.Equal((Real)1, Count());

            Entity<Sim> second = default, third = default;
            SessionSteps.Run(host, sim => second = Spawn(sim, "Scout", sim.LocalCommander, 12, 10), untilNextFrame: true);
            Assert.Equal((Real)2, Count());
            SessionSteps.Run(host, sim =>
            {
                third = Spawn(sim, "Scout", sim.LocalCommander, 12, 12);
                Spawn(sim, "Scout", Entity<Sim>.None, 14, 12);
            }, untilNextFrame: true);
            Assert.Equal((Real)2, Count());

            SessionSteps.Kill(host, second);
            SessionSteps.Kill(host, third);
            Real count = Count();
            for (int i = 0; i < kMaxFrames && count != 1; ++i)
            {
                count = Count();
            }
            Assert.Equal((Real)1, count);
        });

        // The resource reporter, made in the reporter service, reports per monitored resource type
        // the resources each commander holds: the ore node the scout is sent to harvest joins its
        // commander's ore resources (the node is nobody's, so it is no resource point); an ore node
        // the commander owns is a resource point of the type and the commander's from the start.
        [Fact]
        public void TheResourceReporterReportsTheNodesTheCommanderGathersFrom() => SessionSteps.InSession(host =>
        {
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Entity<Sim> scout = StartScout(host);
            var ore = host.Database.GetObject<InventoryAttributes>("Ore");
            var oreTag = host.Database.GetObject<Tag>("Ore resource");
            Entity<Sim> node = default, ownNode = default;
            ResourceReportInfo info = null;
            SessionSteps.Run(host, sim =>
            {
                node = Spawn(sim, "Ore node", Entity<Sim>.None, 10, 6);
                Spawn(sim, "Depot", sim.LocalCommander, 10, 11);
                info = Service<ReporterService>(sim).GetReporter<ResourceReporter, ResourceReporterAttributes>().Resources[oreTag];
            }, untilNextFrame: true);

            SessionSteps.Run(host, sim =>
            {
                Assert.Empty(info.ResourcesPerCommander[commander]);
                Assert.Empty(info.ResourcePoints);
            });

            Harvest(host, scout, node);
            Assert.Equal((Real)2, StepUntilHolds(host, commander, ore, 2));

            SessionSteps.Run(host, sim =>
            {
                Assert.Equal(new[] { node }, info.ResourcesPerCommander[commander].ToArray());
                Assert.Empty(info.ResourcePoints);
                ownNode = Spawn(sim, "Ore node", sim.LocalCommander, 20, 20);
            }, untilNextFrame: true);

            SessionSteps.Run(host, sim =>
            {
                Assert.Equal(new[] { ownNode }, info.ResourcePoints.ToArray());
                Assert.Equal(new[] { node, ownNode }, info.ResourcesPerCommander[commander].ToArray());
            });
        });

        // A change of owner is counted at once: the scout given away leaves its commander's
        // population, and an ore node the commander takes over becomes a resource point of the
        // type (and stops being one when it is given away).
        [Fact]
        public void AChangeOfOwnerMovesTheUnitsPopulationAndTheNodesResourcePoint() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = StartScout(host);
            var population = host.Database.GetObject<InventoryAttributes>("Population");
            var oreTag = host.Database.GetObject<Tag>("Ore resource");
            SessionSteps.Run(host, sim =>
            {
                Entity<Sim> commander = sim.LocalCommander;
                Inventory count = StoreHelper<Sim>.GetInventoryForEntity(commander, population);
                ResourceReportInfo info = Service<ReporterService>(sim).GetReporter<ResourceReporter, ResourceReporterAttributes>().Resources[oreTag];
                Entity<Sim> node = Spawn(sim, "Ore node", Entity<Sim>.None, 10, 6);
                Assert.Equal((Real)1, count.CurrentAmount);

                CommanderOwnershipHelper<Sim>.ChangeCommanderOwnership(scout, Entity<Sim>.None, sim);
                Assert.Equal(Real.Zero, count.CurrentAmount);
                CommanderOwnershipHelper<Sim>.ChangeCommanderOwnership(scout, commander, sim);
                Assert.Equal((Real)1, count.CurrentAmount);

                CommanderOwnershipHelper<Sim>.ChangeCommanderOwnership(node, commander, sim);
                Assert.Equal(new[] { node }, info.ResourcePoints.ToArray());
                CommanderOwnershipHelper<Sim>.ChangeCommanderOwnership(node, Entity<Sim>.None, sim);
                Assert.Empty(info.ResourcePoints);
            });
        });

        // The harvest requirements, checked by the simulation's validator: a harvester can harvest
        // (it carries some node type's cargo), a node cannot; the scout has cargo to return only
        // once it carries some (sent to harvest without a depot, it keeps what it took).
        [Fact]
        public void TheHarvestRequirementsAskForAHarvesterAndForCargo() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = StartScout(host);
            Entity<Sim> node = default;
            var canHarvest = new EntityCanHarvestNodeTypeRequirement();
            var hasCargo = new EntityHasCargoToReturnRequirement();
            bool Check(Sim.Simulation sim, Entity<Sim> subject, RequirementBase requirement) =>
                RequirementHelper<Sim>.CheckRequirements(Service<RequirementValidator<Sim>>(sim), new RequirementContext<Sim>(subject), requirement);

            SessionSteps.Run(host, sim =>
            {
                node = Spawn(sim, "Ore node", Entity<Sim>.None, 10, 6);
                Assert.True(Check(sim, scout, canHarvest));
                Assert.False(Check(sim, node, canHarvest));
                Assert.False(Check(sim, scout, hasCargo));
                Assert.False(Check(sim, node, hasCargo));
            }, untilNextFrame: true);

            Harvest(host, scout, node);
            Assert.Equal((Real)2, StepUntilHolds(host, scout, host.Database.GetObject<InventoryAttributes>("Ore"), 2));
            SessionSteps.Run(host, sim => Assert.True(Check(sim, scout, hasCargo)));
        });
    }
}
