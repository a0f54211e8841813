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
        private static ExampleHost StartSession(Action<JsonArray> change) => SessionSteps.StartChangedSession(data =>
        {
            SessionSteps.AddAISlot(data, 6330);
            change?.Invoke(data);
        }, 2);

        // Runs each step as a command on its own frame, each after the previous step's frame is
        // fully processed.
        private static void RunSteps(Action<JsonArray> change, params Action<Sim.Simulation>[] steps) => SessionSteps.RunSteps(StartSession(change), steps);

        private static List<Entity<Sim>> UnitsOf(Sim.Simulation sim, Entity<Sim> commander)
        {
            // A unit's weapon, an entity its commander owns too, is no unit.
            return SessionSteps.With<CommanderOwnership<Sim>>(sim).Where(unit => unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity == commander && !unit.Has<Weapon>()).ToList();
        }

        // Each commander's base defense map holds one point per unit it owns, in the cell the unit
        // stands in (cells of 16): the human's scout at (10, 8), the AI's soldiers near (40, 40);
        // the map is cleared each frame, so it holds as many at frame 80 as at frame 2.
        [Fact]
        public void EachCommandersInfluenceMapHoldsItsUnitsInfluence() => SessionSteps.InSession(StartSession(null), host =>
        {
            SessionSteps.Run(host, sim =>
            {
                foreach (Entity<Sim> commander in new[] { sim.LocalCommander, SessionSteps.AICommander(sim) })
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
                Assert.Equal(2, SessionSteps.AICommander(sim).GetComponent<InfluenceMapComponent<int>>().BaseDefenseMap.GetValue(new Carbon.Core.Grid.GridCellID(2, 2)).Value);
            }, untilNextFrame: true);
            SessionSteps.Steps(host, 78);
            SessionSteps.Run(host, sim =>
            {
                foreach (Entity<Sim> commander in new[] { sim.LocalCommander, SessionSteps.AICommander(sim) })
                {
                    Assert.Equal(UnitsOf(sim, commander).Count, commander.GetComponent<InfluenceMapComponent<int>>().BaseDefenseMap.SumOfAllValues().Value);
                }
            });
        });
    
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
                Entity<Sim> commander = SessionSteps.AICommander(sim);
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
                foreach (Entity<Sim> soldier in UnitsOf(sim, SessionSteps.AICommander(sim)))
                {
                    AbilityOrder march = Assert.Single(MarchOrders(soldier));
                    Assert.Equal(soldier, Assert.Single(march.IssuedToEntities));
                    Vector3 point = march.Targets[0].TargetPosition;
                    Assert.True((new Vector2(point.X, point.Z) - ScoutPosition).Magnitude < (Real)6);
                }
            });
        }

        // A tree whose root runs a move node ("Step aside": the march ability at an offset of 3 from
        // the unit) orders each soldier's march to the point 3 from where it stands, and it walks there.
        [Fact]
        public void AMoveNodeOrdersTheUnitsMoveAbilityToItsOffsetPoint()
        {
            var targets = new Dictionary<int, Vector2>();
            var distances = new Dictionary<int, Real>();
            RunSteps(data =>
            {
                data.Add(JsonNode.Parse(@"{ ""type"": ""AIMoveNodeAttributes"", ""id"": 7610, ""name"": ""Step aside"", ""MoveAbility"": 6313, ""PositionType"": ""Offset"", ""Offset"": { ""Offset"": { ""X"": 3, ""Y"": 0 } } }"));
                data.First(entry => (int?)entry["id"] == 6321)["Child"] = 7610;
            }, sim =>
            {
                foreach (Entity<Sim> soldier in UnitsOf(sim, SessionSteps.AICommander(sim)))
                {
                    AbilityOrder march = MarchOrders(soldier).First();
                    Vector3 point = march.Targets[0].TargetPosition;
                    targets[soldier.Id] = new Vector2(point.X, point.Z);
                    distances[soldier.Id] = (targets[soldier.Id] - soldier.GetComponent<PositionComponent>().Position2).Magnitude;
                    Assert.True(distances[soldier.Id] > (Real)2 && distances[soldier.Id] < (Real)3.01);
                }
            }, sim => { }, sim =>
            {
                foreach (Entity<Sim> soldier in UnitsOf(sim, SessionSteps.AICommander(sim)))
                {
                    Assert.True((targets[soldier.Id] - soldier.GetComponent<PositionComponent>().Position2).Magnitude < distances[soldier.Id]);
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
                    foreach (Entity<Sim> soldier in UnitsOf(sim, SessionSteps.AICommander(sim)))
                    {
                        start[soldier.Id] = (soldier.GetComponent<PositionComponent>().Position2 - ScoutPosition).Magnitude;
                    }
                    Entity<Sim> team = SessionSteps.AICommander(sim).Parent;
                    Assert.Equal(1, team.GetComponent<AITacticalComponent>().LaunchedWaveCount);
                },
                sim => { },
                sim => { },
                sim =>
                {
                    foreach (Entity<Sim> soldier in UnitsOf(sim, SessionSteps.AICommander(sim)))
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
                    Entity<Sim> commander = SessionSteps.AICommander(sim);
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
                    foreach (Entity<Sim> soldier in UnitsOf(sim, SessionSteps.AICommander(sim)))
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
                Entity<Sim> commander = SessionSteps.AICommander(sim);
                Assert.NotNull(commander.GetComponent<TaskManagerComponent>().Attributes);
                TaskBoardComponent board = commander.GetComponent<TaskBoardComponent>();
                Assert.Equal(GameConstants.TASK_BOARD_QUEUE_CAPACITY, board.Queues.Count);
                TaskBase task = Assert.Single(board.Queues[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX].Tasks);
                Assert.IsType<DoNothingTask>(task);
                Assert.Equal(commander, task.Assignee);
                Assert.Same(task, commander.GetComponent<TaskComponent>().CurrentTask);
            });
        }
    
        // Counting a commander's tasks visits every queue, also those after an empty one: the
        // default queue's do-nothing task and one in the third queue (the second is empty) make two.
        [Fact]
        public void CountingTasksVisitsTheQueuesAfterAnEmptyOne()
        {
            RunSteps(null, sim =>
            {
                Entity<Sim> commander = SessionSteps.AICommander(sim);
                TaskBoardComponent board = commander.GetComponent<TaskBoardComponent>();
                DoNothingTask task = DoNothingTask.Reserve();
                task.Assignee = commander;
                TaskBoardHelper.AddTask(task, TaskQueueType.Add, board);
                Assert.Equal(2, TaskBoardHelper.CountTaskOccurences(board, commander));
            });
        }
    
        // A released task leaves the board: a pending task added to the default queue and released
        // is no longer on it, and the queue holds only the commander's do-nothing task again.
        [Fact]
        public void AReleasedTaskLeavesTheBoard()
        {
            RunSteps(null, sim =>
            {
                TaskBoardComponent board = SessionSteps.AICommander(sim).GetComponent<TaskBoardComponent>();
                DoNothingTask task = DoNothingTask.Reserve();
                TaskBoardHelper.AddTask(task, TaskQueueType.Default, board);
                TaskBoardHelper.ReleaseTask(task, board);
                Assert.DoesNotContain(task, board.Queues[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX].Tasks);
                Assert.Equal(1, board.TaskQueueCounts[GameConstants.TASK_BOARD_DEFAULT_QUEUE_INDEX]);
            });
        }
    
        // A Prepend queue's blocking task is matched against the queue's own query: the second
        // queue, made a Prepend queue for the commander itself, hands its task to the commander.
        [Fact]
        public void APrependQueuesTaskGoesToTheEntityOfItsQuery()
        {
            DoNothingTask task = null;
            RunSteps(null, sim =>
            {
                TaskQueue queue = SessionSteps.AICommander(sim).GetComponent<TaskBoardComponent>().Queues[1];
                queue.QueueType = TaskQueueType.Prepend;
                queue.EntityQuery.AddConditioner(EntityQueryConditioners.Self);
                task = DoNothingTask.Reserve();
                queue.Add(task);
            }, sim => Assert.Equal(SessionSteps.AICommander(sim), task.Assignee));
        }
    
        // An order of an area ability (the soldier's flare, a circle of radius 2) marks its area in
        // the commander's targeting map when it is queued, and in its active map once it starts;
        // the cells outside the area stay unmarked. Its activation is uninterruptible here, so the
        // march the soldier's behaviour tree orders anew (replacing its orders) waits behind it.
        [Fact]
        public void AnAreaAbilitysOrderMarksItsCommandersInfluenceMaps()
        {
            AbilityAttributes flare = null;
            RunSteps(data => data.Single(entry => (string)entry["name"] == "Flare")["UninterruptibleStateFlags"] = "Activated",
                sim =>
                {
                    Entity<Sim> commander = SessionSteps.AICommander(sim);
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
                    InfluenceMapComponent<int> maps = SessionSteps.AICommander(sim).GetComponent<InfluenceMapComponent<int>>();
                    InfluenceMap<int> active = maps.ActiveAOEAbilitiesMap[flare];
                    Assert.Equal(1, active.GetValue(new Vector2(40, 44)).Value);
                    Assert.Equal(0, active.GetValue(new Vector2(8, 8)).Value);
                });
        }
    }
}
