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

        private const int kHarvestStart = 7303;
        private const int kTwoWorkersStart = 7305;
        private const int kSoldiersStart = 6330;

        private static ExampleHost StartSession(int loadout) => SessionSteps.StartChangedSession(data =>
        {
            SessionSteps.AddAISlot(data, loadout);
            data[1]["AIAttributes"] = 6300;
        }, 2);

        private static Real Ore(Sim.Simulation sim, Entity<Sim> entity)
        {
            return StoreHelper<Sim>.GetInventoryForEntity(entity, sim.AttributeDB.GetObject<InventoryAttributes>("Ore")).CurrentAmount;
        }

        // Nobody orders the AI's worker: the AI commander takes the ore node its depot is closest
        // to as its resource node and sends its idle worker there with its harvesting ability; the
        // worker carries the node's ore (2 a trip) to the depot, and the AI commander's store
        // grows until the node is empty.
        [Fact]
        public void TheAICommandersWorkerHarvestsANodeAndItsStoreGrows() => SessionSteps.InSession(StartSession(kHarvestStart), host =>
        {
            Entity<Sim> worker = default;
            Entity<Sim> node = default;
            Real store = -1;
            SessionSteps.Run(host, sim =>
            {
                Entity<Sim> commander = SessionSteps.AICommander(sim);
                worker = SessionSteps.With<HarvesterSimComponent>(sim).Single(unit => unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity == commander);
                node = Assert.Single(SessionSteps.With<ResourceNodeComponent<Sim>>(sim));
                AIResourceNode resourceNode = Assert.Single(commander.GetComponent<AIHarvestingComponent>().ResourceNodes);
                Assert.Equal(node, resourceNode.ResourceNode);
                Assert.Contains(worker, resourceNode.AssignedWorkers);
                store = Ore(sim, commander);
            }, untilNextFrame: true);
            Assert.Equal(0, store);

            for (int i = 0; i < kMaxFrames && store < 4; ++i)
            {
                SessionSteps.Run(host, sim => store = Ore(sim, SessionSteps.AICommander(sim)), untilNextFrame: true);
            }
            Assert.Equal(4, store);
            SessionSteps.Run(host, sim => Assert.Equal(0, Ore(sim, node)), untilNextFrame: true);
        });

        // With two workers (data 7305: at (40, 42) and (41, 42), the depot at (40, 38), ore nodes at
        // (42, 42) and (36, 42)) the AI's harvesting keeps its workers: they are not drafted into
        // its army (which would march them off at the wave's threshold of 2); both harvest the
        // nearer node until it is empty, and the AI then sends them on to its other node, which
        // they empty in turn: the store holds all 8.
        [Fact]
        public void TheAICommandersTwoWorkersHarvestItsNodesOneAfterTheOther() => SessionSteps.InSession(StartSession(kTwoWorkersStart), host =>
        {
            var seen = new List<(Real Store, Real Near, Real Far, bool Drafted)>();
            for (int i = 0; i < kMaxFrames && (seen.Count == 0 || seen[seen.Count - 1].Store < 8); ++i)
            {
                SessionSteps.Run(host, sim =>
                {
                    Entity<Sim> commander = SessionSteps.AICommander(sim);
                    Entity<Sim>[] nodes = SessionSteps.With<ResourceNodeComponent<Sim>>(sim).OrderByDescending(node => node.GetComponent<PositionComponent>().Position2.X).ToArray();
                    bool drafted = SessionSteps.With<HarvesterSimComponent>(sim).Any(worker => worker.IsMember());
                    seen.Add((Ore(sim, commander), Ore(sim, nodes[0]), Ore(sim, nodes[1]), drafted));
                }, untilNextFrame: true);
            }
            Assert.Equal((8, 0, 0, false), seen[seen.Count - 1]);
            Assert.All(seen, frame => Assert.False(frame.Drafted));
            Assert.All(seen.Where(frame => frame.Near > 0), frame => Assert.Equal(4, frame.Far));
        });

        // A node is the AI commander's while the drop-off closest to it is the commander's own: once
        // the human's depot stands nearer the node, the AI lets go of it and takes none in its
        // place.
        [Fact]
        public void TheAICommanderHarvestsOnlyTheNodesWhoseClosestDropOffIsItsOwn()
        {
            Entity<Sim> humanDepot = default;
            SessionSteps.RunSteps(StartSession(kHarvestStart),
                sim =>
                {
                    Entity<Sim> node = Assert.Single(SessionSteps.With<ResourceNodeComponent<Sim>>(sim));
                    Assert.Single(SessionSteps.AICommander(sim).GetComponent<AIHarvestingComponent>().ResourceNodes);
                    Vector2 at = node.GetComponent<PositionComponent>().Position2;
                    humanDepot = SessionSteps.Make(sim, sim.LocalCommander, "Depot", new Vector2(at.X + 1, at.Y));
                },
                sim => Assert.Empty(SessionSteps.AICommander(sim).GetComponent<AIHarvestingComponent>().ResourceNodes));
        }

        // A second AI commander on the AI's team (slot 2, with the harvest start at (50, 50)) that
        // has no harvesting is passed over when the harvesting pass looks for a commander that can
        // afford a worker (here "Harvest" costs 10 ore, which the first cannot pay).
        [Fact]
        public void TheHarvestingPassPassesOverATeamCommanderWithoutHarvesting() => SessionSteps.InSession(SessionSteps.StartChangedSession(data =>
        {
            SessionSteps.AddAISlot(data, kHarvestStart);
            data[1]["AIAttributes"] = 6300;
            data[0]["PlayerLoadouts"].AsArray().Add(JsonNode.Parse(@"{ ""SlotID"": 2, ""Name"": ""Bot2"", ""PlayerType"": ""AI"", ""Roster"": { ""Commander"": { ""ItemID"": 10, ""ItemLevel"": 0 } } }"));
            data[2]["StartLocations"].AsArray().Add(JsonNode.Parse(@"{ ""MapLocation"": { ""X"": 50, ""Y"": 50 }, ""Orientation"": ""West"", ""Team"": 5603, ""Loadout"": " + kHarvestStart + " }"));
            data.Single(entry => (int?)entry["id"] == 6006)["InventoryCosts"] = JsonNode.Parse(@"[ { ""InventoryID"": 5502, ""Amount"": 10, ""Recipient"": ""Commander"" } ]");
        }, 2), host =>
        {
            SessionSteps.Run(host, sim =>
            {
                var commanders = SessionSteps.With<AICommanderExtraComponent>(sim)[0].GetComponent<AICommanderComponent>().Commanders;
                Assert.Equal(2, commanders.Count);
                commanders[1].GetComponent<AICommanderExtraComponent>().AIHarvestingComponent = null;
            }, untilNextFrame: true);
            SessionSteps.Steps(host, 3);
        });

        // The AI's army group is idle (it carries no attack, patrol or mine order), so the group
        // behaviour prunes it each frame: the two soldiers lose their membership outside the group
        // (their member component goes); the group lets the later one go (a removal it is told of
        // as external) and, losing the last, is disbanded instead.
        [Fact]
        public void AnIdleGroupLetsGoOfMembersThatLeftItAndIsDisbandedWithTheLast()
        {
            var removed = new List<(Entity<Sim> Group, Entity<Sim> Member, bool External)>();
            var disbanded = new List<Entity<Sim>>();
            Entity<Sim> group = default;
            List<Entity<Sim>> soldiers = null;
            SessionSteps.RunSteps(StartSession(kSoldiersStart),
                sim =>
                {
                    Entity<Sim> commander = SessionSteps.AICommander(sim);
                    group = commander.GetComponent<CommanderAIGroupComponent>().MemberGroups[0];
                    soldiers = group.GetComponent<AIGroupComponent<Sim>>().Members.ToList();
                    Assert.Equal(2, soldiers.Count);
                    sim.AddHandler<GroupMemberRemovedEvent>(ev => removed.Add((ev.AIGroup, ev.Member, ev.External)));
                    sim.AddHandler<GroupDisbandedEvent>(ev => disbanded.Add(ev.AIGroup));
                    foreach (Entity<Sim> soldier in soldiers)
                    {
                        soldier.RemoveComponent<AIGroupMemberComponent<Sim>>();
                    }
                },
                sim =>
                {
                    var release = Assert.Single(removed);
                    Assert.Equal(group, release.Group);
                    Assert.Equal(soldiers[1], release.Member);
                    Assert.True(release.External);
                    Assert.Equal(group, Assert.Single(disbanded));
                });
        }

        // The AI's army group is made for its commander on team 2: the group's enemy team is the
        // human's team 1.
        [Fact]
        public void TheAIsArmyGroupTakesTheHumansTeamAsItsEnemy() => SessionSteps.RunSteps(StartSession(kSoldiersStart), sim =>
        {
            Entity<Sim> group = SessionSteps.AICommander(sim).GetComponent<CommanderAIGroupComponent>().MemberGroups[0];
            Assert.Equal(sim.LocalCommander.Parent.GetComponent<Team<Sim>>().Id,
                group.GetComponent<TargetTeamComponent>(GeneratedComponents.TargetTeamComponentEnemy).Team);
        });

        // A group that carries an attack order is left to that order: its members that lost their
        // membership are not let go, and the group stands.
        [Fact]
        public void AGroupWithAnAttackOrderIsNotPruned()
        {
            int removals = 0;
            Entity<Sim> group = default;
            SessionSteps.RunSteps(StartSession(kSoldiersStart),
                sim =>
                {
                    group = SessionSteps.AICommander(sim).GetComponent<CommanderAIGroupComponent>().MemberGroups[0];
                    group.AddComponent(new AttackOrderComponent { Type = AbilityType.Attack });
                    sim.AddHandler<GroupMemberRemovedEvent>(ev => ++removals);
                    sim.AddHandler<GroupDisbandedEvent>(ev => ++removals);
                    foreach (Entity<Sim> soldier in group.GetComponent<AIGroupComponent<Sim>>().Members)
                    {
                        soldier.RemoveComponent<AIGroupMemberComponent<Sim>>();
                    }
                },
                sim =>
                {
                    Assert.Equal(0, removals);
                    Assert.Equal(2, group.GetComponent<AIGroupComponent<Sim>>().Members.Count);
                });
        }

        // A commander with an infrastructure manager (given here: nothing in the data makes one)
        // whose task list holds a task of the soldiers' march at a point, one soldier its caster:
        // the manager validates the caster (it cools down no ability) and commands it to march
        // there; as the check is written, it lets go of the casters it found before it counts
        // them, so the task is not taken as valid and stays on its list, and the manager
        // performs the nonexistent chamber assignment instead (no casters).
        [Fact]
        public void TheInfrastructureManagerCommandsItsTasksCasterAndPerformsTheNonexistentChamberAssignment()
        {
            var commands = new List<(Entity<Sim> Commander, Entity<Sim> Caster, Vector3 Point)>();
            var performed = new List<(Entity<Sim> Commander, int CasterCount)>();
            InfrastructureTaskList list = null;
            Entity<Sim> soldier = default;
            SessionSteps.RunSteps(StartSession(kSoldiersStart),
                sim =>
                {
                    Entity<Sim> commander = SessionSteps.AICommander(sim);
                    soldier = commander.GetComponent<CommanderAIGroupComponent>().MemberGroups[0].GetComponent<AIGroupComponent<Sim>>().Members[0];
                    list = new InfrastructureTaskList(false, 1, "Build");
                    var task = new InfrastructureInvocationTask(list, new TaskInvocationInfo<InfrastructureTaskType>(InfrastructureTaskType.NonexistentChamberAssignment));
                    task.AbilityAttributes = sim.AttributeDB.GetAll<AbilityAttributes>().Single(ability => ability.Name == "March");
                    task.Casters.Add(soldier);
                    task.Targets.Add(Target<Sim>.Create(new Vector2(30, 30)));
                    list.Tasks.Add(task);
                    var manager = new InfrastructureManagerComponent();
                    manager.TaskLists.Add(list);
                    commander.AddComponent(new UnitySelectionComponent { SelectedCount = 1 });
                    commander.AddComponent(manager);
                    sim.AddHandler<CommandEvent>(ev => commands.Add((ev.Commander, ev.Caster, ev.Target.TargetPosition)));
                    sim.AddHandler<PerformTaskTransientEvent>(ev => performed.Add((ev.Commander, ev.CasterCount)));
                },
                sim => { },
                sim =>
                {
                    // Each frame does the same (a busy host may run more than one between steps).
                    Assert.NotEmpty(commands);
                    var command = commands[0];
                    Assert.Equal(SessionSteps.AICommander(sim), command.Commander);
                    Assert.Equal(soldier, command.Caster);
                    Assert.Equal(new Vector3(30, 0, 30), command.Point);
                    Assert.NotEmpty(performed);
                    Assert.All(performed, perform => Assert.Equal((SessionSteps.AICommander(sim), 0), perform));
                    Assert.Single(list.Tasks);
                });
        }
    }
}
