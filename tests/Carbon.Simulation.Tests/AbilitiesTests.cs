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
        private const int kMaxFrames = 60;

        private sealed class Scene
        {
            public ExampleHost Host;
            public Entity<Sim> Commander;
            public Entity<Sim> Scout;
            public Entity<Sim> Dummy;
            public AbilityAttributes Zap;
            public InventoryAttributes Health;
        }

        // The shipped data, with an ability the scout lacks.
        private static string WriteData()
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "abilities-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var data = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "game.json"))).AsArray();
            data.Add(JsonNode.Parse(@"{ ""type"": ""AbilityAttributes"", ""id"": 5190, ""name"": ""Unlearned"", ""OnCastActions"": 5103, ""ApplicationType"": ""RunActionOnTarget"", ""TargetInput"": ""SingleTarget"", ""TargetSelection"": ""InputTarget"" }"));
            File.WriteAllText(System.IO.Path.Combine(folder, "game.json"), data.ToJsonString());
            return folder;
        }

        // Starts the session, makes a dummy through the simulation and places the scout at the
        // origin and the dummy at the given distance east of it.
        private static Scene Start(int dummyDistance)
        {
            string dataFolder = WriteData();
            var scene = new Scene { Host = SessionSteps.StartSession(dataFolder) };
            Directory.Delete(dataFolder, true);
            scene.Commander = scene.Host.Controller.LocalSimCommander;
            scene.Zap = scene.Host.Database.GetObject<AbilityAttributes>("Zap");
            scene.Health = scene.Host.Database.GetObject<InventoryAttributes>("Health");
            foreach (Entity<Sim> entity in scene.Host.Controller.EntitySystem.Query().HasAll<AbilityCollectionComponent>())
            {
                scene.Scout = entity;
            }

            SessionSteps.Run(scene.Host, sim =>
            {
                scene.Dummy = sim.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = "Dummy",
                    Blueprint = sim.AttributeDB.GetObject<EntityBlueprint>("Dummy"),
                    LifetimeStage = EntityLifetimeStage.Completed,
                });
                scene.Scout.AddComponent(new PositionComponent { Position3 = Vector3.Zero });
                scene.Dummy.AddComponent(new PositionComponent { Position3 = new Vector3(dummyDistance, 0, 0) });
            }, untilNextFrame: true);
            return scene;
        }

        private static void Command(Scene scene, AbilityAttributes ability, Entity<Sim> target)
        {
            var casters = new Collection<Entity<Sim>>();
            casters.Add(scene.Scout);
            var targets = new Collection<Target<Sim>>();
            targets.Add(Target<Sim>.Create(target));
            var command = new AbilityCommand();
            command.Setup(ability, casters, targets, OrderQueueOption.Enqueue);
            command.Initialize(scene.Commander);
            Assert.True(scene.Host.Controller.ScheduleCommand(command));
        }

        // Reads a value on the simulation thread, once the frame after this step is processed.
        private static T Read<T>(Scene scene, Func<T> read)
        {
            T value = default;
            SessionSteps.Run(scene.Host, sim => value = read(), untilNextFrame: true);
            return value;
        }

        private static Real Health(Scene scene) => StoreHelper<Sim>.GetInventoryForEntity(scene.Dummy, scene.Health).CurrentAmount;

        private static AbilityStateFlags ZapState(Scene scene) => scene.Scout.GetComponent<AbilityCollectionComponent>().Abilities.Find(scene.Zap).CurrentState.GetStateFlag();

        private static int Orders(Scene scene)
        {
            AbilityOrdersComponent orders = scene.Scout.GetComponent<AbilityOrdersComponent>();
            return orders.ActiveOrderStack.Count + orders.OrderQueue.Count;
        }

        // Steps frames until the condition holds; false if it never does.
        private static bool StepUntil(Scene scene, Func<bool> condition)
        {
            for (int i = 0; i < kMaxFrames; ++i)
            {
                if (Read(scene, condition))
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void AZapInRangeDamagesTheDummyOnceASecondInsideTheCooldownDoesNotAndOneAfterItDoes()
        {
            Scene scene = Start(dummyDistance: 2);
            try
            {
                var created = new ConcurrentQueue<AbilityAttributes>();
                scene.Host.Controller.SimEventSystem.AddHandler<AbilityOrderCreatedEvent>(e => created.Enqueue(e.Ability));
                Assert.Equal((Real)100, Read(scene, () => Health(scene)));

                Command(scene, scene.Zap, scene.Dummy);
                Assert.True(StepUntil(scene, () => Orders(scene) == 0 && Health(scene) == 95));
                Assert.Equal(AbilityStateFlags.Cooldown, Read(scene, () => ZapState(scene)));

                // Inside the cooldown the order is refused and ends without a cast.
                Command(scene, scene.Zap, scene.Dummy);
                Assert.True(StepUntil(scene, () => created.Count == 2 && Orders(scene) == 0 && ZapState(scene) == AbilityStateFlags.Cooldown));
                Assert.True(StepUntil(scene, () => ZapState(scene) == AbilityStateFlags.Idle));
                Assert.Equal((Real)95, Read(scene, () => Health(scene)));

                Command(scene, scene.Zap, scene.Dummy);
                Assert.True(StepUntil(scene, () => created.Count == 3 && Orders(scene) == 0));
                Assert.Equal((Real)90, Read(scene, () => Health(scene)));
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }

        [Fact]
        public void AnAbilityTheScoutLacksChangesNothingAndAnOrderOutOfRangeGetsTheScoutInRangeAndCasts()
        {
            Scene scene = Start(dummyDistance: 6);
            try
            {
                var created = new ConcurrentQueue<AbilityAttributes>();
                scene.Host.Controller.SimEventSystem.AddHandler<AbilityOrderCreatedEvent>(e => created.Enqueue(e.Ability));

                Command(scene, scene.Host.Database.GetObject<AbilityAttributes>("Unlearned"), scene.Dummy);
                Assert.True(StepUntil(scene, () => created.Count == 1 && Orders(scene) == 0));
                Assert.Equal((Real)100, Read(scene, () => Health(scene)));

                // Out of range the order asks the scout to get in range; it closes in, and the
                // order casts once the dummy is within range.
                Command(scene, scene.Zap, scene.Dummy);
                Assert.True(StepUntil(scene, () => created.Count == 2));
                Assert.True(StepUntil(scene, () => Orders(scene) == 0));
                Assert.Equal((Real)95, Read(scene, () => Health(scene)));
                Assert.True(Read(scene, () => (PositionComponent.GetPosition2(scene.Dummy) - PositionComponent.GetPosition2(scene.Scout)).Magnitude) <= 4);
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }

        [Fact]
        public void AToggleAutocastCommandReachesTheScoutsAbilityAndACommandedZapStillCastsWhileItAutocasts()
        {
            Scene scene = Start(dummyDistance: 2);
            try
            {
                Ability zap = Read(scene, () => scene.Scout.GetComponent<AbilityCollectionComponent>().Abilities.Find(scene.Zap));
                Assert.False(Read(scene, () => zap.AutocastNext));

                var casters = new Collection<Entity<Sim>>();
                casters.Add(scene.Scout);
                var command = new ToggleAutocastAbilityCommand();
                command.Setup(scene.Zap, casters, true);
                command.Initialize(scene.Commander);
                Assert.True(scene.Host.Controller.ScheduleCommand(command));
                Assert.True(StepUntil(scene, () => zap.AutocastNext));

                // The setting takes effect with the next cast: after its cooldown the ability
                // autocasts, and a commanded cast is still taken.
                Command(scene, scene.Zap, scene.Dummy);
                Assert.True(StepUntil(scene, () => Health(scene) == 95 && ZapState(scene) == AbilityStateFlags.Autocast));
                Assert.True(Read(scene, () => zap.AutocastActive));
                Command(scene, scene.Zap, scene.Dummy);
                Assert.True(StepUntil(scene, () => Health(scene) == 90));
            }
            finally
            {
                SessionSteps.EndSession(scene.Host);
            }
        }
    }
}
