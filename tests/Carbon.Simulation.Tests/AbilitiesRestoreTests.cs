/*
 * Tests, each in its own session of the example host, of ability rules restored over the shipped
 * data: an activation cost, a required tech, an upkeep, an action that orders another ability, and
 * approach when out of range. ChangeData edits the data before the session starts, and Start
 * places the scout and the dummy. The small readers below give health, supplies, ability state,
 * order count and frame number. Each test issues an order through Command, then steps the session
 * until a condition holds, asserting that it did, and reads the values through scene.Read.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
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
    // The restored ability rules in sessions of the example host: the scout (at the origin) zaps a
    // "Dummy" (100 health) with abilities added to its collection here, each the shipped "Zap"
    // (5 damage, range 4) with one more rule: "Costly zap" costs its commander 30 supplies (the
    // commander holds 50), "Drilled zap" needs the tech Drills, "Channel zap" stays active 5 s
    // and takes 20 supplies a second from the commander while it is.
    [Collection(ExampleHostCollection.Name)]
    public class AbilitiesRestoreTests
    {
        /// <summary>
        /// The entities and inventory kinds the tests read; Start fills every field before a test
        /// body runs.
        /// </summary>
        private sealed class Scene : SessionScene
        {
            public Entity<Sim> Commander;
            public Entity<Sim> Scout;
            public Entity<Sim> Dummy;
            public InventoryAttributes Health;
            public InventoryAttributes Supplies;
        }

        // The shipped data with the abilities above added to the scout's collection.
        private static void ChangeData(JsonArray data)
        {
            // This is a run of JSON members, not an object: each ability below splices it between
            // its own members, so it must stay without braces and without a trailing comma.
            const string zap = @"""OnCastActions"": 5103, ""ApplicationType"": ""RunActionOnTarget"", ""TargetSelection"": ""InputTarget"", ""TargetInput"": ""SingleTarget"", ""UseRangeLimits"": true, ""MaximumRange"": 4, ""GetInRangeToCast"": true";
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 5180, ""name"": ""Costly zap"", " + zap + @", ""InventoryCosts"": [{ ""InventoryID"": 5502, ""Amount"": 30, ""Recipient"": ""Commander"" }] }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 5181, ""name"": ""Drilled zap"", " + zap + @", ""RequiredTech"": [6119] }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 5182, ""name"": ""Channel zap"", " + zap + @", ""UseChannelTimeOverride"": true, ""ChannelTime"": 5, ""CooldownTime"": 10, ""UpkeepCosts"": [{ ""Cost"": { ""InventoryID"": 5502, ""Amount"": 20, ""Recipient"": ""Commander"" }, ""Interval"": 1 }] }"));
            // These three entries chain by id: 5185 runs 5184 on its caster with no target, and
            // 5184 finds targets through 5183 (travel range 4) and enqueues an order of ability
            // 5102.
            data.Add(JsonNode.Parse(@"{ ""type"": ""AreaOfEffectTargetFinderAttributes"", ""id"": 5183, ""name"": ""Around the caster"", ""TravelRange"": 4, ""TargetFilter"": 5910 }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""IssueAbilityOrderActionProvider"", ""id"": 5184, ""name"": ""Order a zap"", ""Ability"": 5102, ""TargetFinderAttributes"": 5183, ""EnqueueOption"": ""Enqueue"" }"));
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 5185, ""name"": ""Zap nearby"", ""OnCastActions"": 5184, ""ApplicationType"": ""RunActionOnSelf"", ""TargetSelection"": ""Caster"", ""TargetInput"": ""NoTarget"" }"));
            // Only the entry with id 5101 is changed; entries without an id are skipped by the
            // null check before the cast. Its first collection gets 5180, 5181, 5182 and 5185.
            // 5183 and 5184 are not added, since they are only reached through 5185.
            foreach (JsonNode node in data)
            {
                if (node["id"] != null && (int)node["id"] == 5101)
                {
                    JsonArray entries = node["AbilitiesCollection"][0]["AbilityForLifetimeStageEntryArray"].AsArray();
                    foreach (int ability in new[] { 5180, 5181, 5182, 5185 })
                    {
                        entries.Add(JsonNode.Parse(@"{ ""PersistThroughLifetime"": true, ""Ability"": " + ability + " }"));
                    }
                }
            }
        }

        /// <summary>
        /// dummyDistance is passed to PlaceScoutAndDummy. The tests use 2, inside the range of 4,
        /// and 8, outside it.
        /// </summary>
        private static Scene Start(int dummyDistance)
        {
            var scene = new Scene { Host = SessionSteps.StartChangedSession(ChangeData), MaxFrames = 80 };
            scene.Commander = scene.Host.Controller.LocalSimCommander;
            scene.Health = scene.Host.Database.GetObject<InventoryAttributes>("Health");
            scene.Supplies = scene.Host.Database.GetObject<InventoryAttributes>("Supplies");
            (scene.Scout, scene.Dummy) = AbilitiesTests.PlaceScoutAndDummy(scene.Host, dummyDistance);
            return scene;
        }

        /// <summary>
        /// An untargeted command passes an empty target array, as "Zap nearby" (NoTarget) needs.
        /// </summary>
        private static void Command(Scene scene, string ability, bool targeted = true) =>
            SessionSteps.Cast(scene.Host, ability, scene.Scout, targeted ? new[] { Target<Sim>.Create(scene.Dummy) } : new Target<Sim>[0]);

        /// <summary>
        /// The dummy's current health and the commander's current supplies are read from their
        /// inventories.
        /// </summary>
        private static Real Health(Scene scene) => StoreHelper<Sim>.GetInventoryForEntity(scene.Dummy, scene.Health).CurrentAmount;

        private static Real Supplies(Scene scene) => StoreHelper<Sim>.GetInventoryForEntity(scene.Commander, scene.Supplies).CurrentAmount;

        /// <summary>
        /// Looks up the named ability in the scout's collection and gives the flag of its current
        /// state.
        /// </summary>
        private static AbilityStateFlags State(Scene scene, string ability) =>
            scene.Scout.GetComponent<AbilityCollectionComponent>().Abilities.Find(scene.Host.Database.GetObject<AbilityAttributes>(ability)).CurrentState.GetStateFlag();

        private static int Orders(Scene scene) => SessionSteps.Orders(scene.Scout);

        /// <summary>
        /// The absolute number of the last processed sim frame; the upkeep test subtracts two of
        /// these.
        /// </summary>
        private static uint Frame(Scene scene) => scene.Host.Frames.LastProcessedSimFrame.Absolute;

        [Fact]
        public void ACastTakesItsActivationCostAndAnOrderItsCommanderCannotPayIsRefused() => SessionSteps.InSession(Start(dummyDistance: 2), scene =>
        {
            // The commander starts at 50. One cast at 30 leaves 20, and the dummy's health goes
            // from 100 to 95.
            Assert.Equal((Real)50, scene.Read(() => Supplies(scene)));

            Command(scene, "Costly zap");
            // The wait includes the health, so it ends only once the zap has landed, not merely
            // when the order queue empties.
            Assert.True(scene.StepUntil(() => Orders(scene) == 0 && Health(scene) == 95));
            Assert.Equal((Real)20, scene.Read(() => Supplies(scene)));

            // 20 supplies do not pay for a second one: nothing is cast and nothing is taken.
            Command(scene, "Costly zap");
            // An empty queue only shows that the refused order is gone; the reads after it show
            // that it had no effect.
            Assert.True(scene.StepUntil(() => Orders(scene) == 0));
            Assert.Equal((Real)95, scene.Read(() => Health(scene)));
            Assert.Equal((Real)20, scene.Read(() => Supplies(scene)));
        });

        [Fact]
        public void AnAbilityIsNotCastBeforeItsRequiredTechIsCompletedForTheCommander() => SessionSteps.InSession(Start(dummyDistance: 2), scene =>
        {
            Command(scene, "Drilled zap");
            // Without the tech, the order still leaves the queue, but the dummy keeps all 100
            // health.
            Assert.True(scene.StepUntil(() => Orders(scene) == 0));
            Assert.Equal((Real)100, scene.Read(() => Health(scene)));

            // Adds Drills to the commander's tech tree in the Completed state, inside the sim,
            // before the second order is issued.
            SessionSteps.Run(scene.Host, sim => TechTreeHelpers.AddTech(scene.Commander, TechTreeComponent<Sim>.GetOrAddTechTreeComponent(scene.Commander),
                sim.AttributeDB.GetObject<TechAttributes>("Drills"), TechState.Completed, sim), untilNextFrame: true);
            Command(scene, "Drilled zap");
            Assert.True(scene.StepUntil(() => Orders(scene) == 0 && Health(scene) == 95));
        });

        [Fact]
        public void AnActiveAbilityPaysItsUpkeepEachIntervalAndIsForcedOutWhenItCannot() => SessionSteps.InSession(Start(dummyDistance: 2), scene =>
        {
            Command(scene, "Channel zap");
            // The frames of entering Activated and then Cooldown bound how long the ability stayed
            // active.
            Assert.True(scene.StepUntil(() => State(scene, "Channel zap") == AbilityStateFlags.Activated));
            uint activated = Frame(scene);
            Assert.True(scene.StepUntil(() => State(scene, "Channel zap") == AbilityStateFlags.Cooldown));
            uint forcedOut = Frame(scene);

            // Paid after one and two seconds (50 - 2 x 20); the third payment finds 10 and the
            // ability leaves its 5 s activation then.
            Assert.Equal((Real)10, scene.Read(() => Supplies(scene)));
            Assert.InRange(forcedOut - activated, 25u, 40u);
            // The zap landed once, for 5, even though the ability was then forced out.
            Assert.Equal((Real)95, scene.Read(() => Health(scene)));
        });

        // "Zap nearby" (no target) runs an IssueAbilityOrderAction on the scout: it finds the
        // entities within 4 of the scout, picks the dummy and orders the scout's "Zap" on it.
        [Fact]
        public void AnIssueAbilityOrderActionOrdersTheCasterToZapTheEntityItFindsAroundIt() => SessionSteps.InSession(Start(dummyDistance: 2), scene =>
        {
            // Each created ability order is recorded with its first target, in creation order, for
            // the comparison below.
            var created = new System.Collections.Concurrent.ConcurrentQueue<(string Ability, Target<Sim> Target)>();
            scene.Host.Controller.SimEventSystem.AddHandler<AbilityOrderCreatedEvent>(e => created.Enqueue((e.Ability.Name, e.Targets.GetOrDefault(0))));

            Command(scene, "Zap nearby", targeted: false);
            // Two orders are expected: the one for "Zap nearby" itself, then the one its action
            // issues for "Zap".
            Assert.True(scene.StepUntil(() => created.Count == 2 && Orders(scene) == 0 && Health(scene) == 95));
            // The first order was given no target, so its recorded target is Target None. The
            // second targets the dummy, the one entity the finder picked.
            Assert.Equal(new[] { ("Zap nearby", Target<Sim>.None), ("Zap", Target<Sim>.Create(scene.Dummy)) }, created.ToArray());
        });

        [Fact]
        public void AnOrderOutOfRangePutsTheAbilityInApproachUntilItsCasterIsInRange() => SessionSteps.InSession(Start(dummyDistance: 8), scene =>
        {
            Command(scene, "Costly zap");
            // At distance 8 the order cannot be cast from where the scout stands, so the ability
            // waits in Approach.
            Assert.True(scene.StepUntil(() => State(scene, "Costly zap") == AbilityStateFlags.Approach));
            // While approaching, neither the damage nor the activation cost of 30 has been
            // applied.
            Assert.Equal((Real)100, scene.Read(() => Health(scene)));
            Assert.Equal((Real)50, scene.Read(() => Supplies(scene)));

            Assert.True(scene.StepUntil(() => Orders(scene) == 0 && Health(scene) == 95));
            // The cast happened only after the scout closed to within the range of 4.
            Assert.True(scene.Read(() => (PositionComponent.GetPosition2(scene.Dummy) - PositionComponent.GetPosition2(scene.Scout)).Magnitude) <= 4);
            Assert.Equal((Real)20, scene.Read(() => Supplies(scene)));
            Assert.NotEqual(AbilityStateFlags.Approach, scene.Read(() => State(scene, "Costly zap")));
        });
    }
}
