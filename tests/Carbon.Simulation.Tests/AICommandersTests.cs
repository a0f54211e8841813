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
    // slot of type AI: slot 1 starts at (40, 40) on team 2 with the AI's start loadout (two soldiers
    // at (40, 42) and (40, 38) that run the soldier tree and can march), and the game plays the
    // data's AI (an attack wave of threshold 2). The human's scout stands at (10, 8).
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
                @"{ ""MapLocation"": { ""X"": 40, ""Y"": 40 }, ""Orientation"": ""West"", ""Team"": 5603, ""Loadout"": 6330 }"));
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
            // A unit's weapon, an entity its commander owns too, is no unit.
            return With<CommanderOwnership<Sim>>(sim).Where(unit => unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity == commander && !unit.Has<Weapon>()).ToList();
        }

        // Each commander's base defense map holds one point per unit it owns, in the cell the unit
        // stands in (cells of 16): the human's scout at (10, 8), the AI's soldiers near (40, 40).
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
                Assert.Equal(2, AICommander(sim).GetComponent<InfluenceMapComponent<int>>().BaseDefenseMap.GetValue(new Carbon.Core.Grid.GridCellID(2, 2)).Value);
            });
        }
    
        private static Entity<Sim> ArmyGroup(Entity<Sim> commander)
        {
            return commander.GetComponent<CommanderAIGroupComponent>().MemberGroups[0];
        }

        // The AI commander forms a group of its units: its army group, a child of the commander,
        // holds both soldiers, each of which knows its group.
        [Fact]
        public void TheAICommanderFormsAGroupOfItsUnits()
        {
            RunSteps(null, sim =>
            {
                Entity<Sim> commander = AICommander(sim);
                List<Entity<Sim>> soldiers = UnitsOf(sim, commander);
                Assert.Equal(2, soldiers.Count);

                Entity<Sim> group = ArmyGroup(commander);
                AIGroupComponent<Sim> groupComponent = group.GetComponent<AIGroupComponent<Sim>>();
                Assert.Equal(commander, group.Parent);
                Assert.Equal(commander, groupComponent.Commander);
                Assert.Equal(soldiers.OrderBy(s => s.Id), groupComponent.Members.OrderBy(s => s.Id));
                foreach (Entity<Sim> soldier in soldiers)
                {
                    Assert.Equal(group, soldier.GetComponent<AIGroupMemberComponent<Sim>>().AIGroupEntity);
                }
            });
        }
    
        private static readonly Vector2 ScoutPosition = new Vector2(10, 8);

        // The soldiers' orders of their march (the ability the group gives them), active or queued.
        private static List<AbilityOrder> MarchOrders(Entity<Sim> soldier)
        {
            AbilityOrdersComponent orders = soldier.GetComponent<AbilityOrdersComponent>();
            return orders.ActiveOrderStack.Concat(orders.OrderQueue).Where(order => order.Ability.Name == "March").ToList();
        }

        // Once the wave is sent, each soldier's behaviour tree orders its march at the point its
        // group gave it: a point near the scout, the enemy commander's unit.
        [Fact]
        public void TheBehaviourTreeIssuesAbilityOrdersToTheGroupsUnits()
        {
            RunSteps(null, sim =>
            {
                foreach (Entity<Sim> soldier in UnitsOf(sim, AICommander(sim)))
                {
                    AbilityOrder march = Assert.Single(MarchOrders(soldier));
                    Assert.Equal(soldier, Assert.Single(march.IssuedToEntities));
                    Vector3 point = march.Targets[0].TargetPosition;
                    Assert.True((new Vector2(point.X, point.Z) - ScoutPosition).Magnitude < (Real)6);
                }
            });
        }

        // The attack wave's threshold (2) is met by the two soldiers: the wave goes, and the soldiers
        // move toward the scout.
        [Fact]
        public void TheAttackWaveMovesTowardTheEnemyCommandersUnitsOnceItsThresholdIsMet()
        {
            var start = new Dictionary<int, Real>();
            RunSteps(null,
                sim =>
                {
                    foreach (Entity<Sim> soldier in UnitsOf(sim, AICommander(sim)))
                    {
                        start[soldier.Id] = (soldier.GetComponent<PositionComponent>().Position2 - ScoutPosition).Magnitude;
                    }
                    Entity<Sim> team = AICommander(sim).Parent;
                    Assert.Equal(1, team.GetComponent<AITacticalComponent>().LaunchedWaveCount);
                },
                sim => { },
                sim => { },
                sim =>
                {
                    foreach (Entity<Sim> soldier in UnitsOf(sim, AICommander(sim)))
                    {
                        Assert.True((soldier.GetComponent<PositionComponent>().Position2 - ScoutPosition).Magnitude < start[soldier.Id]);
                    }
                });
        }
    
        // With a threshold of 3 the two soldiers form the group but the wave waits: no wave is sent,
        // the soldiers get no march and stay where they started.
        [Fact]
        public void AWaveBelowItsThresholdStaysHome()
        {
            Action<JsonArray> threshold3 = data =>
            {
                foreach (JsonNode entry in data)
                {
                    if ((int?)entry["id"] == 6301)
                    {
                        entry["TacticalWaveAttributesCollection"][0]["WaveLaunchBaseThreshold"] = 3;
                    }
                }
            };
            var start = new Dictionary<int, Vector2>();
            RunSteps(threshold3,
                sim =>
                {
                    Entity<Sim> commander = AICommander(sim);
                    Assert.Equal(2, ArmyGroup(commander).GetComponent<AIGroupComponent<Sim>>().Members.Count);
                    Assert.Equal(0, commander.Parent.GetComponent<AITacticalComponent>().LaunchedWaveCount);
                    foreach (Entity<Sim> soldier in UnitsOf(sim, commander))
                    {
                        Assert.Empty(MarchOrders(soldier));
                        start[soldier.Id] = soldier.GetComponent<PositionComponent>().Position2;
                    }
                },
                sim => { },
                sim =>
                {
                    foreach (Entity<Sim> soldier in UnitsOf(sim, AICommander(sim)))
                    {
                        Assert.Equal(start[soldier.Id], soldier.GetComponent<PositionComponent>().Position2);
                    }
                });
        }
    
        // The AI commander gets its task manager and task board: four queues, the default one
        // taking tasks for the commander itself, whose do-nothing task the board hands to it.
        [Fact]
        public void TheAICommandersTaskBoardHandsItsDefaultTaskToTheCommander()
        {
            RunSteps(null, sim =>
            {
                Entity<Sim> commander = AICommander(sim);
                Assert.NotNull(commander.GetComponent<TaskManagerComponent>().Attributes);
                TaskBoardComponent board = commander.GetComponent<TaskBoardComponent>();
                Assert.Equal(GameConstants.TASK_BOARD_QUEUE_CAPACITY, board.Queues.Count);
                TaskBase task = Assert.Single(board.Queues[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX].Tasks);
                Assert.IsType<DoNothingTask>(task);
                Assert.Equal(commander, task.Assignee);
                Assert.Same(task, commander.GetComponent<TaskComponent>().CurrentTask);
            });
        }
    
        // An order of an area ability (the soldier's flare, a circle of radius 2) marks its area in
        // the commander's targeting map when it is queued, and in its active map once it starts;
        // the cells outside the area stay unmarked.
        [Fact]
        public void AnAreaAbilitysOrderMarksItsCommandersInfluenceMaps()
        {
            AbilityAttributes flare = null;
            RunSteps(null,
                sim =>
                {
                    Entity<Sim> commander = AICommander(sim);
                    Entity<Sim> soldier = UnitsOf(sim, commander).First();
                    flare = sim.AttributeDB.GetAll<AbilityAttributes>().Single(ability => ability.Name == "Flare");
                    AbilityAttributes march = sim.AttributeDB.GetAll<AbilityAttributes>().Single(ability => ability.Name == "March");
                    sim.Post(CancelAbilityOrderRequestEvent.GetEvent(soldier, march, AbilityOrderStatusFilter.Active | AbilityOrderStatusFilter.Queued, true));
                    sim.Post(EnqueueAbilityOrderEvent.GetEvent(commander, flare, soldier, Target<Sim>.Create(new Vector2(40, 44)), OrderQueueOption.Enqueue));

                    InfluenceMap<int> targeting = commander.GetComponent<InfluenceMapComponent<int>>().AbilitiesTargetingMaps[flare];
                    Assert.Equal(1, targeting.GetValue(new Vector2(40, 44)).Value);
                    Assert.Equal(0, targeting.GetValue(new Vector2(8, 8)).Value);
                },
                sim => { },
                sim => { },
                sim => { },
                sim =>
                {
                    InfluenceMapComponent<int> maps = AICommander(sim).GetComponent<InfluenceMapComponent<int>>();
                    InfluenceMap<int> active = maps.ActiveAOEAbilitiesMap[flare];
                    Assert.Equal(1, active.GetValue(new Vector2(40, 44)).Value);
                    Assert.Equal(0, active.GetValue(new Vector2(8, 8)).Value);
                });
        }
    }
}
