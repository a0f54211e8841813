using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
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
    // The target partition in a session of the example host over the shipped data with a second
    // player slot (as in VisionTests): the scout of slot 0 at (10, 8), slot 1's "Enemy" units at
    // (14, 8) and (30, 8). Here the scout and the enemy units are targetable (the data's
    // "Targetable" interaction) and an enemy unit has attack target priority 2.
    [Collection(ExampleHostCollection.Name)]
    public class TargetPartitionTests
    {
        private const byte kEnemyPriority = 2;

        private static void ChangeData(JsonArray data)
        {
            SessionSteps.AddSecondSlot(data, "Enemy", "Human", 20, 8, 5620);
            data.Add(JsonNode.Parse(@"{ ""type"": ""TargetPriorityAttributes"", ""id"": 6701, ""name"": ""Priority target"", ""AttackTargetPriority"": 2 }"));
            foreach (JsonNode node in data)
            {
                int id = node["id"] != null ? (int)node["id"] : 0;
                if (id == 20 || id == 5610)
                {
                    node["ElementsArray"].AsArray().Add(6700);
                }
                if (id == 5610)
                {
                    node["ElementsArray"].AsArray().Add(6701);
                }
            }
        }

        // The two commanders turn hostile to each other (as an attack would make them).
        private static void TurnHostile(Sim.Simulation sim)
        {
            Entity<Sim> enemyCommander = CommanderOf(Enemies(sim)[0]);
            CommanderRelationHelper.SetDiplomacyState(sim.LocalCommander, enemyCommander, DiplomacyState.Hostile, sim);
            CommanderRelationHelper.SetDiplomacyState(enemyCommander, sim.LocalCommander, DiplomacyState.Hostile, sim);
        }

        // Runs each step as a command on its own frame, each after the previous step's frame is
        // fully processed.
        private static void RunSteps(params Action<Sim.Simulation>[] steps) => SessionSteps.RunSteps(SessionSteps.StartChangedSession(ChangeData, 2), steps);

        private static Entity<Sim> Scout(Sim.Simulation sim)
        {
            return sim.EntitySystem.Query().HasAll<SightComponent>().ToArray().Single();
        }

        // Slot 1's enemy units, nearest to the scout first.
        private static Entity<Sim>[] Enemies(Sim.Simulation sim)
        {
            return sim.EntitySystem.Query().HasAll<FogOfWarComponent>().ToArray()
                .Where(entity => entity.DebugLabel == "Enemy")
                .OrderBy(entity => entity.GetComponent<PositionComponent>().Position2.X)
                .ToArray();
        }

        private static Entity<Sim> CommanderOf(Entity<Sim> unit)
        {
            return unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity;
        }

        private static T Service<T>(Sim.Simulation sim) where T : class
        {
            var context = (ServiceContext)typeof(Sim.Simulation).GetField("mContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim);
            return context.Get<T>();
        }

        // The entities the scout's commander finds around the scout among the collections of the
        // commanders whose relation shares a flag with the state.
        private static List<Entity<Sim>> FindAroundScout(Sim.Simulation sim, Real range, DiplomacyState state)
        {
            var found = new Collection<Entity<Sim>>();
            Service<EntityProximityService>(sim).FindEntitiesWithinProximity(new Circle(PositionComponent.GetPosition2(Scout(sim)), Real.Zero), range, found,
                sim.LocalCommander, state, default(WeaponIsEnabledAndCanAttackTargetPredicate));
            return found.ToList();
        }

        // The simulation's validator asks whether at least one entity of the state stands within
        // the radius around the scout.
        private static bool ScoutHasWithin(Sim.Simulation sim, int radius, DiplomacyState state)
        {
            var requirement = new EntitiesWithinProximityRequirement
            {
                Shape = new ShapeAttributes { Radius = radius },
                ProximityDataContainerCollection = new Collection<ProximityDataContainer>(),
            };
            requirement.ProximityDataContainerCollection.Add(new ProximityDataContainer
            {
                DiplomacyState = state,
                OperationType = OperationType.GreaterThanOrEqualTo,
                EntityCount = 1,
            });
            return Service<RequirementValidator<Sim>>(sim).CheckRequirementsSatisfied(new RequirementContext<Sim>(Scout(sim), sim.LocalCommander), requirement);
        }

        [Fact]
        public void AnEnemyUnitIsInTheCollectionTheScoutsCommanderTargetsByItsPriorityAndAProximitySearchAroundTheScoutFindsIt()
        {
            RunSteps(TurnHostile, sim =>
            {
                Entity<Sim> commander = sim.LocalCommander;
                Entity<Sim> enemy = Enemies(sim)[0];
                Entity<Sim> enemyCommander = CommanderOf(enemy);

                // The enemy stands in its commander's collection, in the list of its priority,
                // which the scout's commander reaches as hostile; the scout (friendly) is not there.
                TargetEntityCollection hostile = CommanderEntityTypeLogic.GetTargetEntityCollectionNonAlloc(commander, enemyCommander, DiplomacyState.Hostile);
                Assert.Same(enemyCommander.GetComponent<TargetEntityCollection>(), hostile);
                Assert.Contains(enemy, hostile.TargetsByPriority[kEnemyPriority]);
                Assert.DoesNotContain(Scout(sim), hostile.TargetsByPriority.Values.SelectMany(list => list));
                Assert.Contains(Scout(sim), commander.GetComponent<TargetEntityCollection>().TargetsByPriority[TargetPriorityAttributes.kMinPriority]);

                // A search around the scout finds the enemy within 6 and not the far one; a search
                // for friends finds neither the enemy nor the scout itself.
                Assert.Equal(new[] { enemy }, FindAroundScout(sim, 6, DiplomacyState.Hostile));
                Assert.Empty(FindAroundScout(sim, 6, DiplomacyState.Friendly));
            });
        }

        // The proximity requirement of the simulation's validator counts through the same search:
        // an enemy within the radius, none within a smaller one, and no friendly unit but the
        // scout, which does not count itself.
        [Fact]
        public void TheProximityRequirementCountsTheEnemiesTheSearchFindsAroundTheScout()
        {
            RunSteps(TurnHostile, sim =>
            {
                Assert.True(ScoutHasWithin(sim, 6, DiplomacyState.Hostile));
                Assert.False(ScoutHasWithin(sim, 2, DiplomacyState.Hostile));
                Assert.False(ScoutHasWithin(sim, 6, DiplomacyState.Self | DiplomacyState.Friendly));
            });
        }

        // A killed enemy leaves its commander's collection and is no longer found; a unit that
        // changes owner moves to its new commander's collection.
        [Fact]
        public void AKilledEnemyLeavesTheCollectionAndAUnitChangingOwnerMovesToItsNewCommanders()
        {
            Entity<Sim> enemy = default;
            Entity<Sim> farEnemy = default;
            RunSteps(TurnHostile, sim =>
            {
                Entity<Sim>[] enemies = Enemies(sim);
                enemy = enemies[0];
                farEnemy = enemies[1];
                sim.Post(TriggerEntityKillRequestEvent.GetEvent(enemy, Entity<Sim>.None, Entity<Sim>.None));
                CommanderOwnershipHelper<Sim>.ChangeCommanderOwnership(farEnemy, sim.LocalCommander, sim);
            }, sim => { }, sim =>
            {
                Assert.Empty(FindAroundScout(sim, 6, DiplomacyState.Hostile));
                Assert.Contains(farEnemy, sim.LocalCommander.GetComponent<TargetEntityCollection>().TargetsByPriority[kEnemyPriority]);
                Assert.Contains(farEnemy, FindAroundScout(sim, 30, DiplomacyState.Self));
            });
        }
    }
}
