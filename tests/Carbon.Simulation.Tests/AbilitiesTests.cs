using System;
using System.Collections.Concurrent;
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
    // Sessions of the example host whose scout casts its ability "Zap" (5 damage to a target's
    // health, range 4, cooldown 2 s, getting in range to cast) at a "Dummy" with 100 health, both
    // from the shipped data. Each test places the scout and the dummy by hand.
    [Collection(ExampleHostCollection.Name)]
    public class AbilitiesTests
    {
        private sealed class Scene : SessionScene
        {
            public Entity<Sim> Commander;
            public Entity<Sim> Scout;
            public Entity<Sim> Dummy;
            public AbilityAttributes Zap;
            public InventoryAttributes Health;
        }

        // Starts the session over the shipped data, with an ability the scout lacks, and places the
        // scout and a dummy.
        private static Scene Start(int dummyDistance, Action<JsonArray> change = null)
        {
            var scene = new Scene { Host = SessionSteps.StartChangedSession(data =>
            {
                data.Add(JsonNode.Parse(
                    @"{ ""type"": ""AbilityAttributes"", ""id"": 5190, ""name"": ""Unlearned"", ""OnCastActions"": 5103, ""ApplicationType"": ""RunActionOnTarget"", ""TargetInput"": ""SingleTarget"", ""TargetSelection"": ""InputTarget"" }"));
                change?.Invoke(data);
            }) };
            scene.Commander = scene.Host.Controller.LocalSimCommander;
            scene.Zap = scene.Host.Database.GetObject<AbilityAttributes>("Zap");
            scene.Health = scene.Host.Database.GetObject<InventoryAttributes>("Health");
            (scene.Scout, scene.Dummy) = PlaceScoutAndDummy(scene.Host, dummyDistance);
            return scene;
        }

        // Makes a dummy through the simulation and places the scout (the entity with abilities) at
        // the origin and the dummy at the given distance east of it.
        internal static (Entity<Sim> Scout, Entity<Sim> Dummy) PlaceScoutAndDummy(ExampleHost host, int dummyDistance)
        {
            Entity<Sim> scout = Entity<Sim>.None, dummy = Entity<Sim>.None;
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AbilityCollectionComponent>())
            {
                scout = entity;
            }

            SessionSteps.Run(host, sim =>
            {
                dummy = sim.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = "Dummy",
                    Blueprint = sim.AttributeDB.GetObject<EntityBlueprint>("Dummy"),
                    LifetimeStage = EntityLifetimeStage.Completed,
                });
                scout.AddComponent(new PositionComponent { Position3 = Vector3.Zero });
                dummy.AddComponent(new PositionComponent { Position3 = new Vector3(dummyDistance, 0, 0) });
            }, untilNextFrame: true);
            return (scout, dummy);
        }

        private static void Command(Scene scene, AbilityAttributes ability, Entity<Sim> target) =>
            SessionSteps.Cast(scene.Host, ability, new[] { scene.Scout }, new[] { Target<Sim>.Create(target) });

        private static Real Health(Scene scene) => StoreHelper<Sim>.GetInventoryForEntity(scene.Dummy, scene.Health).CurrentAmount;

        private static AbilityStateFlags ZapState(Scene scene) => scene.Scout.GetComponent<AbilityCollectionComponent>().Abilities.Find(scene.Zap).CurrentState.GetStateFlag();

        private static int Orders(Scene scene) => SessionSteps.Orders(scene.Scout);

        [Fact]
        public void AZapInRangeDamagesTheDummyOnceASecondInsideTheCooldownDoesNotAndOneAfterItDoes() => SessionSteps.InSession(Start(dummyDistance: 2), scene =>
        {
            var created = new ConcurrentQueue<AbilityAttributes>();
            scene.Host.Controller.SimEventSystem.AddHandler<AbilityOrderCreatedEvent>(e => created.Enqueue(e.Ability));
            Assert.Equal((Real)100, scene.Read(() => Health(scene)));

            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => Orders(scene) == 0 && Health(scene) == 95));
            Assert.Equal(AbilityStateFlags.Cooldown, scene.Read(() => ZapState(scene)));

            // Inside the cooldown the order is refused and ends without a cast.
            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => created.Count == 2 && Orders(scene) == 0 && ZapState(scene) == AbilityStateFlags.Cooldown));
            Assert.True(scene.StepUntil(() => ZapState(scene) == AbilityStateFlags.Idle));
            Assert.Equal((Real)95, scene.Read(() => Health(scene)));

            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => created.Count == 3 && Orders(scene) == 0));
            Assert.Equal((Real)90, scene.Read(() => Health(scene)));
        });

        [Fact]
        public void AnAbilityTheScoutLacksChangesNothingAndAnOrderOutOfRangeGetsTheScoutInRangeAndCasts() => SessionSteps.InSession(Start(dummyDistance: 6), scene =>
        {
            var created = new ConcurrentQueue<AbilityAttributes>();
            scene.Host.Controller.SimEventSystem.AddHandler<AbilityOrderCreatedEvent>(e => created.Enqueue(e.Ability));

            Command(scene, scene.Host.Database.GetObject<AbilityAttributes>("Unlearned"), scene.Dummy);
            Assert.True(scene.StepUntil(() => created.Count == 1 && Orders(scene) == 0));
            Assert.Equal((Real)100, scene.Read(() => Health(scene)));

            // Out of range the order asks the scout to get in range; it closes in, and the
            // order casts once the dummy is within range.
            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => created.Count == 2));
            Assert.True(scene.StepUntil(() => Orders(scene) == 0));
            Assert.Equal((Real)95, scene.Read(() => Health(scene)));
            Assert.True(scene.Read(() => (PositionComponent.GetPosition2(scene.Dummy) - PositionComponent.GetPosition2(scene.Scout)).Magnitude) <= 4);
        });

        // The scout zaps the dummy and is killed; its abilities go back to the pool, and a scout
        // made next takes them with no cast input of the dead scout's.
        [Fact]
        public void AScoutMadeAfterAZappingScoutIsKilledCarriesNoneOfItsCastInput() => SessionSteps.InSession(Start(dummyDistance: 2), scene =>
        {
            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => Orders(scene) == 0 && Health(scene) == 95));
            SessionSteps.Kill(scene.Host, scene.Scout);
            Assert.True(scene.StepUntil(() => !scene.Scout.IsValid));

            Entity<Sim> scout = default;
            SessionSteps.Run(scene.Host, sim => scout = SessionSteps.Make(sim, scene.Commander, "Scout", new Vector2(5, 5)), untilNextFrame: true);
            Assert.All(scene.Read(() => scout.GetComponent<AbilityCollectionComponent>().Abilities.ToArray()),
                ability => Assert.Empty(ability.MostRecentCastInput.Targets));
        });

        // With "Zap damage" dealt over time with no interval and no duration, a zap still deals its
        // damage once.
        [Fact]
        public void AZapDealtOverTimeWithNoIntervalDamagesTheDummyOnce() => SessionSteps.InSession(Start(2, data =>
        {
            foreach (JsonNode node in data)
            {
                if (node["id"] != null && (int)node["id"] == 5103)
                {
                    node["type"] = "HealthOverTimeActionProvider";
                }
            }
        }), scene =>
        {
            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => Orders(scene) == 0 && ZapState(scene) == AbilityStateFlags.Cooldown));
            Assert.Equal((Real)95, scene.Read(() => Health(scene)));
        });

        [Fact]
        public void AToggleAutocastCommandReachesTheScoutsAbilityAndACommandedZapStillCastsWhileItAutocasts() => SessionSteps.InSession(Start(dummyDistance: 2), scene =>
        {
            Ability zap = scene.Read(() => scene.Scout.GetComponent<AbilityCollectionComponent>().Abilities.Find(scene.Zap));
            Assert.False(scene.Read(() => zap.AutocastNext));

            var casters = new Collection<Entity<Sim>>();
            casters.Add(scene.Scout);
            var command = new ToggleAutocastAbilityCommand();
            command.Setup(scene.Zap, casters, true);
            command.Initialize(scene.Commander);
            Assert.True(scene.Host.Controller.ScheduleCommand(command));
            Assert.True(scene.StepUntil(() => zap.AutocastNext));

            // The setting takes effect with the next cast: after its cooldown the ability
            // autocasts, and a commanded cast is still taken.
            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => Health(scene) == 95 && ZapState(scene) == AbilityStateFlags.Autocast));
            Assert.True(scene.Read(() => zap.AutocastActive));
            Command(scene, scene.Zap, scene.Dummy);
            Assert.True(scene.StepUntil(() => Health(scene) == 90));
        });
    }
}
