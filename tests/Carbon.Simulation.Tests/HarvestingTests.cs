using System;
using System.Collections.Generic;
using System.Linq;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Harvesting, in sessions of the example host with the shipped data: the scout (at 10, 8) is a
    // harvester that carries 2 "Ore" a trip, takes 0.5 s at a node and reaches 1 around it, and has
    // the ability "Harvest"; an "Ore node" holds 4 ore; a "Depot" is a drop-off, and the commander's
    // store holds ore (up to 100). Each test makes the node and the depot where it needs them.
    [Collection(ExampleHostCollection.Name)]
    public class HarvestingTests
    {
        private const int kMaxFrames = 120;

        private sealed class Scene : SessionScene
        {
            public Entity<Sim> Commander;
            public Entity<Sim> Scout;
            public Entity<Sim> Node;
            public Entity<Sim> Depot;
            public InventoryAttributes Ore;
        }

        // An entity of the blueprint at the point, owned by the commander (or by nobody).
        private static Entity<Sim> Spawn(Sim.Simulation sim, string blueprintName, Entity<Sim> owner, int x, int y) =>
            SessionSteps.Make(sim, owner, blueprintName, new Vector2(x, y), sim.LocalCommander);

        // Starts a session with the node (north of the scout) and, unless told otherwise, the
        // commander's depot (south of it).
        private static Scene Start(bool withDepot = true)
        {
            var scene = new Scene { Host = SessionSteps.StartSession() };
            scene.Commander = scene.Host.Controller.LocalSimCommander;
            scene.Ore = scene.Host.Database.GetObject<InventoryAttributes>("Ore");
            foreach (Entity<Sim> entity in scene.Host.Controller.EntitySystem.Query().HasAll<HarvesterSimComponent>())
            {
                scene.Scout = entity;
            }

            SessionSteps.Run(scene.Host, sim =>
            {
                scene.Node = Spawn(sim, "Ore node", Entity<Sim>.None, 10, 6);
                if (withDepot)
                {
                    scene.Depot = Spawn(sim, "Depot", sim.LocalCommander, 10, 11);
                }
            }, untilNextFrame: true);
            return scene;
        }

        private static void Command(Scene scene, string ability, Entity<Sim> target) => SessionSteps.Cast(scene.Host, ability, scene.Scout, Target<Sim>.Create(target));

        private static Real Ore(Scene scene, Entity<Sim> entity) => StoreHelper<Sim>.GetInventoryForEntity(entity, scene.Ore).CurrentAmount;

        private static Type HarvestState(Scene scene) => scene.Scout.GetComponent<HarvesterSimComponent>().CurrentState.GetType();

        // What the commander's store, the node and the scout's cargo hold after a frame.
        private struct Amounts
        {
            public Real Store;
            public Real Node;
            public Real Cargo;
            public Type State;
        }

        // Steps frames, keeping the amounts of each, until the condition holds (or the frames run
        // out).
        private static List<Amounts> StepUntil(Scene scene, Func<Amounts, bool> condition, int maxFrames = kMaxFrames)
        {
            var seen = new List<Amounts>();
            for (int i = 0; i < maxFrames; ++i)
            {
                Amounts amounts = default;
                SessionSteps.Run(scene.Host, sim => amounts = new Amounts
                {
                    Store = Ore(scene, scene.Commander),
                    Node = Ore(scene, scene.Node),
                    Cargo = Ore(scene, scene.Scout),
                    State = HarvestState(scene),
                }, untilNextFrame: true);
                seen.Add(amounts);
                if (condition(amounts))
                {
                    break;
                }
            }
            return seen;
        }

        // The store's amounts in the order they were held.
        private static List<Real> Distinct(List<Amounts> seen, Func<Amounts, Real> amount)
        {
            var values = new List<Real>();
            foreach (Amounts amounts in seen)
            {
                if (values.Count == 0 || values[values.Count - 1] != amount(amounts))
                {
                    values.Add(amount(amounts));
                }
            }
            return values;
        }

        // The harvest order sends the scout to the node; it takes its carry amount (2), brings it
        // to the depot, where the commander's store grows by 2, and goes back until the node is
        // empty (4 in two trips); then it stops.
        [Fact]
        public void AHarvestOrderCarriesTheNodesOreToTheDepotTripByTripUntilTheNodeIsEmpty() => SessionSteps.InSession(Start(), scene =>
        {
            Command(scene, "Harvest", scene.Node);
            List<Amounts> seen = StepUntil(scene, a => a.Store == 4 && a.State == typeof(IdleHarvestState));

            Amounts last = seen[seen.Count - 1];
            Assert.Equal((Real)4, last.Store);
            Assert.Equal(Real.Zero, last.Node);
            Assert.Equal(Real.Zero, last.Cargo);
            Assert.Equal(typeof(IdleHarvestState), last.State);
            Assert.Equal(new List<Real> { 0, 2, 4 }, Distinct(seen, a => a.Store));
            Assert.Equal(new List<Real> { 4, 2, 0 }, Distinct(seen, a => a.Node));
            Assert.Equal(new List<Real> { 0, 2, 0, 2, 0 }, Distinct(seen, a => a.Cargo));

            // Nothing more comes once the node is empty.
            StepUntil(scene, a => false, 10).ForEach(a => Assert.Equal((Real)4, a.Store));
        });

        // A scout that looks for nodes around it (a search radius of 5) still harvests the node it
        // was sent to: at the node it takes its 2 a trip and carries them to the depot.
        [Fact]
        public void AScoutWithASearchRadiusTakesItsCargoAtTheNodeAndBringsItToTheDepot() => SessionSteps.InSession(Start(), scene =>
        {
            SessionSteps.Run(scene.Host, sim => scene.Scout.GetComponent<HarvesterSimComponent>().Attributes.ResourceNodeSearchRadius = 5);
            Command(scene, "Harvest", scene.Node);
            List<Amounts> seen = StepUntil(scene, a => a.Store == 4);

            Assert.Equal((Real)4, seen[seen.Count - 1].Store);
            Assert.Equal(new List<Real> { 0, 2 }, Distinct(seen, a => a.Cargo).Take(2).ToList());
        });

        // A node that has run dry gives nothing: the scout sent to it stops harvesting there and
        // carries nothing.
        [Fact]
        public void AHarvestOrderOnAnEmptyNodeGivesNothingAndTheScoutStops() => SessionSteps.InSession(Start(), scene =>
        {
            SessionSteps.Run(scene.Host, sim => StoreHelper<Sim>.GetInventoryForEntity(scene.Node, scene.Ore).SetCurrentAmount(Real.Zero));
            Command(scene, "Harvest", scene.Node);
            List<Amounts> seen = StepUntil(scene, a => a.State == typeof(IdleHarvestState));

            Assert.Equal(typeof(IdleHarvestState), seen[seen.Count - 1].State);
            seen.AddRange(StepUntil(scene, a => false, 10));
            seen.ForEach(a =>
            {
                Assert.Equal(Real.Zero, a.Store);
                Assert.Equal(Real.Zero, a.Node);
                Assert.Equal(Real.Zero, a.Cargo);
            });
        });

        // The level's ore field (data 7304) places two ore nodes of no player slot, each at the
        // centre of its cell, and the player's depot and second scout: each scout harvests a node
        // until it is empty (the store holds all 8), and a scout then ordered onto its emptied node
        // idles there while the session goes on.
        [Fact]
        public void TwoScoutsEmptyTheLevelsUnownedNodesAndAScoutOrderedOntoAnEmptyNodeIdles() => SessionSteps.InSession(SessionSteps.StartChangedSession(data => data[2]["PlacedEntitiesLayer"] = 7304), host =>
        {
            var ore = host.Database.GetObject<InventoryAttributes>("Ore");
            Entity<Sim>[] scouts = null;
            Entity<Sim>[] nodes = null;
            SessionSteps.Run(host, sim =>
            {
                scouts = SessionSteps.With<HarvesterSimComponent>(sim).OrderBy(scout => scout.GetComponent<PositionComponent>().Position2.X).ToArray();
                nodes = SessionSteps.With<ResourceNodeComponent<Sim>>(sim).OrderBy(node => node.GetComponent<PositionComponent>().Position2.X).ToArray();
                Assert.Equal(new[] { new Vector2((Real)10.5, (Real)5.5), new Vector2((Real)14.5, (Real)5.5) }, nodes.Select(node => node.GetComponent<PositionComponent>().Position2));
                Assert.All(nodes, node => Assert.False(node.Has<CommanderOwnership<Sim>>()));
            });
            SessionSteps.Cast(host, "Harvest", scouts[0], Target<Sim>.Create(nodes[0]));
            SessionSteps.Cast(host, "Harvest", scouts[1], Target<Sim>.Create(nodes[1]));
            Func<Entity<Sim>, Real> amount = entity => StoreHelper<Sim>.GetInventoryForEntity(entity, ore).CurrentAmount;
            Func<bool> idle = () => scouts.All(scout => scout.GetComponent<HarvesterSimComponent>().CurrentState is IdleHarvestState);
            Assert.True(SessionSteps.StepUntil(host, () => amount(host.Controller.LocalSimCommander) == 8 && nodes.All(node => amount(node) == 0) && idle(), kMaxFrames));

            SessionSteps.Cast(host, "Harvest", scouts[0], Target<Sim>.Create(nodes[0]));
            SessionSteps.Steps(host, 10);
            Assert.True(SessionSteps.Read(host, idle));
        });

        // Without a drop-off of its commander the scout keeps the cargo it took and takes no more;
        // the commander's store does not change.
        [Fact]
        public void WithoutADepotTheScoutKeepsItsCargoAndTheStoreDoesNotGrow() => SessionSteps.InSession(Start(withDepot: false), scene =>
        {
            Command(scene, "Harvest", scene.Node);
            List<Amounts> seen = StepUntil(scene, a => a.Cargo == 2);
            Assert.Equal((Real)2, seen[seen.Count - 1].Cargo);

            List<Amounts> after = StepUntil(scene, a => false, 20);
            after.ForEach(a =>
            {
                Assert.Equal(Real.Zero, a.Store);
                Assert.Equal((Real)2, a.Node);
                Assert.Equal((Real)2, a.Cargo);
                Assert.Equal(typeof(ReturningHarvestState), a.State);
            });
        });

        // The scout's component, given back to its pool while it heads for the depot, is handed out
        // again for the next harvester without that drop-off, goal and flags.
        [Fact]
        public void AHarvesterComponentReleasedOnItsWayToTheDepotIsReservedAgainWithoutItsDropOffAndFlags() => SessionSteps.InSession(Start(), scene =>
        {
            Command(scene, "Harvest", scene.Node);
            Assert.True(scene.StepUntil(() => scene.Scout.GetComponent<HarvesterSimComponent>().CurrentDropOff == scene.Depot));
            HarvesterSimComponent released = null, reserved = null;
            SessionSteps.Run(scene.Host, sim =>
            {
                released = scene.Scout.GetComponent<HarvesterSimComponent>();
                scene.Scout.RemoveComponent<HarvesterSimComponent>();
                released.Release();
                reserved = HarvesterSimComponent.Reserve(null, HarvestingHarvestState.Create());
            });
            Assert.Same(released, reserved);
            Assert.False(reserved.CurrentDropOff.IsValid || reserved.HasGoal || reserved.IsDroppingOff);
        });
    }
}
