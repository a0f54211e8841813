/*
 * Each test builds a Scene: a session host, the local commander, the Supplies inventory attributes
 * and a Barracks made at (20, 20). Handlers record production-started and produced events, each
 * with the frame last processed when it ran. Tests cast abilities on the Barracks, step frames
 * until a condition holds and read sim state through Read, checking costs, timing and where the
 * produced entity appears. The construction test uses a bare host, with a Worker and construction
 * events, instead of a Scene.
 */
using System;
using System.Collections.Concurrent;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Production in sessions of the example host over the shipped data: a Barracks (made in a
    // step for the local commander) trains a Scout through its ability "Train Scout" (10 supplies
    // from the commander's store, 1 s) and sets its rally point through "Set Rally Point".
    [Collection(ExampleHostCollection.Name)]
    public class ProductionTests
    {
        /// <summary>
        /// Upper bound on frames for each StepUntil in the construction test.
        /// </summary>
        private const int kMaxFrames = 60;

        private sealed class Scene : SessionScene
        {
            public Entity<Sim> Commander;
            public Entity<Sim> Barracks;
            public InventoryAttributes Supplies;
            /// <summary>
            /// Keeps a clone of each event rather than the instance passed to the handler.
            /// </summary>
            public readonly ConcurrentQueue<EntityProducedEvent> Produced = new ConcurrentQueue<EntityProducedEvent>();
            public readonly ConcurrentQueue<int> Started = new ConcurrentQueue<int>();
            /// <summary>
            /// Each is set from LastProcessedSimFrame when its handler runs; their difference is
            /// checked against the build time.
            /// </summary>
            public uint StartedFrame;
            public uint ProducedFrame;
        }

        /// <summary>
        /// Its XZ, (20, 20), is where Make puts the Barracks, and it is where a Scout appears when
        /// no rally point is set.
        /// </summary>
        private static readonly Vector3 kBarracksPosition = new Vector3(20, 0, 20);

        private static Scene Start()
        {
            var scene = new Scene { Host = SessionSteps.StartSession() };
            scene.Commander = scene.Host.Controller.LocalSimCommander;
            scene.Supplies = scene.Host.Database.GetObject<InventoryAttributes>("Supplies");
            // Handlers are registered before the Barracks exists, so its first production events
            // are caught.
            scene.Host.Controller.SimEventSystem.AddHandler<EntityProducedEvent>(e => { scene.ProducedFrame = scene.Host.Frames.LastProcessedSimFrame.Absolute; scene.Produced.Enqueue(e.Clone()); });
            scene.Host.Controller.SimEventSystem.AddHandler<ProductionStartedEvent<Sim>>(e => { scene.StartedFrame = scene.Host.Frames.LastProcessedSimFrame.Absolute; scene.Started.Enqueue(e.ItemID); });
            SessionSteps.Run(scene.Host, sim => scene.Barracks = SessionSteps.Make(sim, scene.Commander, "Barracks", kBarracksPosition.XZ), untilNextFrame: true);
            return scene;
        }

        private static void Cast(Scene scene, string ability, params Target<Sim>[] targets) => SessionSteps.Cast(scene.Host, ability, scene.Barracks, targets);

        private static Real Supplies(Scene scene) => StoreHelper<Sim>.GetInventoryForEntity(scene.Commander, scene.Supplies).CurrentAmount;

        /// <summary>
        /// Counts only queue 0 of the Barracks' production component.
        /// </summary>
        private static int Queued(Scene scene) => scene.Barracks.GetComponent<ProductionComponent>().GetQueue(0).ProductionQueueCollection.Count;

        [Fact]
        public void ATrainOrderTakesTheCostAtOnceAndTheScoutAppearsAtTheBarracksAfterItsBuildTime() => SessionSteps.InSession(Start(), scene =>
        {
            // The commander's store starts at 50 supplies.
            Assert.Equal((Real)50, scene.Read(() => Supplies(scene)));

            Cast(scene, "Train Scout");
            Assert.True(scene.StepUntil(() => Queued(scene) == 1));
            // The cost is taken at queue time: 50 - 10 = 40, before any Scout exists.
            Assert.Equal((Real)40, scene.Read(() => Supplies(scene)));
            Assert.Empty(scene.Produced);

            Assert.True(scene.StepUntil(() => scene.Produced.Count == 1 && Queued(scene) == 0));
            // One second (10 frames) after its production started.
            Assert.InRange(scene.ProducedFrame - scene.StartedFrame, 9u, 11u);
            Assert.True(scene.Produced.TryPeek(out EntityProducedEvent produced));
            Assert.Equal(scene.Barracks, produced.Producer);
            Assert.Equal("Scout", produced.Blueprint.Name);
            // With no rally point set, the Scout appears at the Barracks' own position.
            Assert.Equal(kBarracksPosition, scene.Read(() => PositionComponent.GetPosition3(produced.ProducedEntity)));
            Assert.Equal(scene.Commander, scene.Read(() => CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(produced.ProducedEntity)));
            // The store stays at 40, so nothing more was charged when the Scout appeared.
            Assert.Equal((Real)40, scene.Read(() => Supplies(scene)));
        });

        [Fact]
        public void WithARallyPointSetTheScoutAppearsThere() => SessionSteps.InSession(Start(), scene =>
        {
            var rallyPoint = new Vector3(30, 0, 24);
            Cast(scene, "Set Rally Point", Target<Sim>.Create(rallyPoint));
            // Stepping ends once the Barracks' RallyPoint is no longer None.
            Assert.True(scene.StepUntil(() => scene.Barracks.GetComponent<ProductionComponent>().RallyPoint != Target<Sim>.None));

            Cast(scene, "Train Scout");
            Assert.True(scene.StepUntil(() => scene.Produced.Count == 1));
            Assert.True(scene.Produced.TryPeek(out EntityProducedEvent produced));
            // The Scout appears exactly at the rally point, not at the Barracks.
            Assert.Equal(rallyPoint, scene.Read(() => PositionComponent.GetPosition3(produced.ProducedEntity)));
        });

        [Fact]
        public void ACancelReturnsTheCostAndNoScoutAppears() => SessionSteps.InSession(Start(), scene =>
        {
            Cast(scene, "Train Scout");
            // Waits for production to start so the started item's id is known for the cancel.
            Assert.True(scene.StepUntil(() => scene.Started.Count == 1));
            Assert.Equal((Real)40, scene.Read(() => Supplies(scene)));
            Assert.True(scene.Started.TryPeek(out int itemID));

            var cancel = new CancelProductionCommand();
            // The cancel names the Barracks, the started item's id and the queue tag from the
            // database, and is initialized with the commander.
            cancel.Setup(scene.Barracks, itemID, scene.Host.Database.GetObject<Tag>("Barracks queue tag"));
            cancel.Initialize(scene.Commander);
            Assert.True(scene.Host.Controller.ScheduleCommand(cancel));

            Assert.True(scene.StepUntil(() => Queued(scene) == 0));
            // A full refund: the store is back to 50.
            Assert.Equal((Real)50, scene.Read(() => Supplies(scene)));
            // 15 more frames is past the 10-frame build time, so a Scout would have appeared if
            // production had continued.
            scene.Steps(15);
            Assert.Empty(scene.Produced);
        });

        [Fact]
        public void AnOrderTheStoreCannotPayIsRefusedAndNothingIsTaken() => SessionSteps.InSession(Start(), scene =>
        {
            // One supply short of the 10 the Scout costs.
            SessionSteps.Run(scene.Host, sim => StoreHelper<Sim>.GetInventoryForEntity(scene.Commander, scene.Supplies).SetCurrentAmount((Real)9), untilNextFrame: true);

            Cast(scene, "Train Scout");
            // The queue must stay empty on each of the 15 reads.
            for (int i = 0; i < 15; ++i)
            {
                Assert.Equal(0, scene.Read(() => Queued(scene)));
            }
            Assert.Equal((Real)9, scene.Read(() => Supplies(scene)));
            Assert.Empty(scene.Started);
            Assert.Empty(scene.Produced);
        });
    

        // A Worker (made in a step, 8 away from the site: it walks within its ability's range of 3)
        // builds a Depot through "Build Depot": 2 s of construction at the worker's rate of 1.
        [Fact]
        public void ABuildOrderPlacesTheDepotUnderConstructionAndTheWorkerBuildsItOverItsConstructionTime() => SessionSteps.InSession(host =>
        {
            var started = new ConcurrentQueue<Entity<Sim>>();
            var finished = new ConcurrentQueue<Entity<Sim>>();
            uint startFrame = 0, finishFrame = 0;
            host.Controller.SimEventSystem.AddHandler<ConstructionStartedEvent>(e => { startFrame = host.Frames.LastProcessedSimFrame.Absolute; started.Enqueue(e.EntityInConstruction); });
            host.Controller.SimEventSystem.AddHandler<ConstructionFinishedEvent>(e => { finishFrame = host.Frames.LastProcessedSimFrame.Absolute; finished.Enqueue(e.ConstructedEntity); });
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Entity<Sim> worker = Entity<Sim>.None;
            // The worker stands at (10, 20) and the site is at (18, 0, 20), 8 apart, so it must
            // walk about 5 to come within range.
            SessionSteps.Run(host, sim => worker = SessionSteps.Make(sim, commander, "Worker", new Vector2(10, 20)), untilNextFrame: true);

            var site = new Vector3(18, 0, 20);
            SessionSteps.Cast(host, "Build Depot", worker, Target<Sim>.Create(site));

            Entity<Sim> depot = Entity<Sim>.None;
            // Reads the depot local, which is assigned by the TryPeek inside the StepUntil
            // predicate below; the lambda is called only after that.
            Func<EntityLifetimeStage> stage = () => depot.GetComponent<EntityInitializationComponent<Sim>>().CurrentLifetimeStage;

            // The frame limit is kMaxFrames - 1, that is 59.
            Assert.True(SessionSteps.StepUntil(host, () => started.TryPeek(out depot), kMaxFrames - 1));
            // The worker is within its range of 3 of the site when construction starts.
            Assert.True(SessionSteps.Read(host, () => (PositionComponent.GetPosition3(worker) - site).Magnitude <= (Real)3));
            Assert.True(SessionSteps.Read(host, () => depot.GetComponent<EntityInitializationComponent<Sim>>().Blueprint.Name == "Depot"
                && stage() == EntityLifetimeStage.Construction
                && PositionComponent.GetPosition3(depot) == site
                && worker.GetComponent<ConstructorComponent>().CurrentEntityToConstruct == depot));

            // About two seconds (20 frames) after it started the depot is complete.
            Assert.True(SessionSteps.StepUntil(host, () => finished.Count == 1, kMaxFrames - 1));
            // 20 frames, which is 2 s at the worker's rate of 1, with one frame of slack on each
            // side.
            Assert.InRange(finishFrame - startFrame, 19u, 21u);
            Assert.Equal(depot, Assert.Single(finished));
            Assert.True(SessionSteps.Read(host, () => stage() == EntityLifetimeStage.Completed && !depot.Has<UnderConstructionComponent>()
                && !worker.GetComponent<ConstructorComponent>().CurrentEntityToConstruct.IsValid));
            // After finishing, the worker's orders go down to zero.
            Assert.True(SessionSteps.StepUntil(host, () => SessionSteps.Orders(worker) == 0, kMaxFrames - 1));
        });
    

        // "Research Drills" produces the tech Drills (20 supplies, 1 s) for the commander; the
        // Barracks' ability "Drill" names it as required, and its tier 1 names it.
        [Fact]
        public void ResearchingTheTechTakesItsCostAndUnlocksTheAbilityThatNamesIt() => SessionSteps.InSession(Start(), scene =>
        {
            var modified = new ConcurrentQueue<(Entity<Sim> Owner, TechAttributes Tech, TechState State)>();
            scene.Host.Controller.SimEventSystem.AddHandler<TechModifiedEvent<Sim>>(e => modified.Enqueue((e.TechOwner, e.TechAttributes, e.CurrentTechState)));
            TechAttributes drills = scene.Host.Database.GetObject<TechAttributes>("Drills");
            AbilityAttributes drill = scene.Host.Database.GetObject<AbilityAttributes>("Drill");
            Func<bool> unlocked = () => AbilitySimHelpers.IsTechCompletedForAbility(scene.Barracks, drill);
            Assert.False(scene.Read(unlocked));
            var tiers = new ConcurrentQueue<(Entity<Sim> Entity, int Tier)>();
            scene.Host.Controller.SimEventSystem.AddHandler<TierTechUpdatedEvent>(e => tiers.Enqueue((e.Entity, e.TierLevel)));
            // The Barracks starts at tier 0.
            Assert.Equal(0, scene.Read(() => scene.Barracks.GetComponent<TierTechComponent<Sim>>().CurrentTier.TierLevel));

            Cast(scene, "Research Drills");
            Assert.True(scene.StepUntil(() => Queued(scene) == 1));
            // 50 - 20 = 30 is taken when the research is queued.
            Assert.Equal((Real)30, scene.Read(() => Supplies(scene)));
            // Still locked while the research is only queued.
            Assert.False(scene.Read(unlocked));

            Assert.True(scene.StepUntil(() => Queued(scene) == 0));
            // Exactly one modification, owned by the commander rather than the Barracks, moving
            // Drills to Completed.
            Assert.Equal(new[] { (scene.Commander, drills, TechState.Completed) }, modified.ToArray());
            // Steps until the ability counts the tech as completed; this may come after the queue
            // empties.
            Assert.True(scene.StepUntil(unlocked));
            Assert.True(scene.Read(() => scene.Commander.GetComponent<TechTreeComponent<Sim>>().TechStateToTechDictionary[TechState.Completed].ContainsKey(drills)));
            // The Barracks' tier 1 names Drills (researched by its commander): it is upgraded.
            Assert.Equal(1, scene.Read(() => scene.Barracks.GetComponent<TierTechComponent<Sim>>().CurrentTier.TierLevel));
            Assert.Contains((scene.Barracks, 1), tiers.ToArray());
            Assert.Empty(scene.Produced);
            // The store is unchanged after completion, so no further cost was taken.
            Assert.Equal((Real)30, scene.Read(() => Supplies(scene)));
        });
    }
}
