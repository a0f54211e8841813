using System;
using System.Collections.Concurrent;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The construction queue in sessions of the example host over the shipped data: a construct
    // order's request (EnqueueConstructionRequestEvent) is taken in by the construction queue
    // processor, which pays its costs and places its site on the constructor's queue. A Worker
    // (made in a step, 8 away from the site) casts "Build Two Depots" (two depots, 2 s each at its
    // rate of 1) or "Build Bunker" (20 supplies from the commander's store of 50, 1 s, a 2 by 2
    // footprint given in the step as the JSON reader leaves it empty).
    [Collection(ExampleHostCollection.Name)]
    public class ConstructionQueueTests
    {
        private static readonly Vector3 kSite = new Vector3(18, 0, 20);

        private sealed class Scene : SessionScene
        {
            public Entity<Sim> Commander;
            public Entity<Sim> Worker;
            public InventoryAttributes Supplies;
            public readonly ConcurrentQueue<Entity<Sim>> Enqueued = new ConcurrentQueue<Entity<Sim>>();
            public readonly ConcurrentQueue<(Entity<Sim> Site, uint Frame)> Started = new ConcurrentQueue<(Entity<Sim>, uint)>();
            public readonly ConcurrentQueue<(Entity<Sim> Site, uint Frame)> Finished = new ConcurrentQueue<(Entity<Sim>, uint)>();
        }

        private static Scene Start()
        {
            var scene = new Scene { Host = SessionSteps.StartSession() };
            ExampleHost host = scene.Host;
            scene.Commander = host.Controller.LocalSimCommander;
            scene.Supplies = host.Database.GetObject<InventoryAttributes>("Supplies");
            host.Controller.SimEventSystem.AddHandler<ConstructionEnqueuedEvent>(e => scene.Enqueued.Enqueue(e.QueuedEntityToConstruct));
            host.Controller.SimEventSystem.AddHandler<ConstructionStartedEvent>(e => scene.Started.Enqueue((e.EntityInConstruction, host.Frames.LastProcessedSimFrame.Absolute)));
            host.Controller.SimEventSystem.AddHandler<ConstructionFinishedEvent>(e => scene.Finished.Enqueue((e.ConstructedEntity, host.Frames.LastProcessedSimFrame.Absolute)));
            SessionSteps.Run(host, sim =>
            {
                ((GridConnectivityModifierAttributes)sim.AttributeDB.FindObjectByName("Bunker footprint")).Foundation = new Grid2(2);
                scene.Worker = SessionSteps.Make(sim, scene.Commander, "Worker", new Vector2(10, 20));
            }, untilNextFrame: true);
            return scene;
        }

        private static void Cast(Scene scene, string ability) => SessionSteps.Cast(scene.Host, ability, scene.Worker, Target<Sim>.Create(kSite));

        private static Real Supplies(Scene scene) => StoreHelper<Sim>.GetInventoryForEntity(scene.Commander, scene.Supplies).CurrentAmount;

        private static bool IsOrderDone(Scene scene) => SessionSteps.Orders(scene.Worker) == 0;

        // One order asks for two depots at once: both sites are queued on the worker, the first
        // is started and built, and the second starts when the first completes.
        [Fact]
        public void AConstructionQueuedBehindAnotherStartsWhenTheFirstCompletes() => SessionSteps.InSession(Start(), scene =>
        {
            Cast(scene, "Build Two Depots");
            Assert.True(scene.StepUntil(() => scene.Enqueued.Count == 2));
            Entity<Sim>[] sites = scene.Enqueued.ToArray();
            Assert.True(scene.Read(() =>
            {
                var constructor = scene.Worker.GetComponent<ConstructorComponent>();
                return constructor.CurrentEntityToConstruct == sites[0]
                    && constructor.EntityToConstructQueue.Count == 1 && constructor.EntityToConstructQueue[0] == sites[1];
            }));
            Assert.Equal(new[] { sites[0] }, Array.ConvertAll(scene.Started.ToArray(), s => s.Site));

            Assert.True(scene.StepUntil(() => scene.Finished.Count == 2));
            var started = scene.Started.ToArray();
            var finished = scene.Finished.ToArray();
            Assert.Equal(sites, Array.ConvertAll(started, s => s.Site));
            Assert.Equal(sites, Array.ConvertAll(finished, s => s.Site));
            // The second starts in the frame after the first completes (its start request is
            // handled by the next pass) and is built over its own two seconds (20 frames).
            Assert.Equal(finished[0].Frame + 1, started[1].Frame);
            Assert.InRange(finished[1].Frame - started[1].Frame, 19u, 21u);
            Assert.True(scene.StepUntil(() => IsOrderDone(scene)));
        });

        // With one build at a time allowed (the data allows the queue's 15), the order for two
        // depots gets its first site and the second request is refused.
        [Fact]
        public void AConstructorAtItsSimultaneousBuildsLimitIsRefusedTheNextConstruction() => SessionSteps.InSession(Start(), scene =>
        {
            SessionSteps.Run(scene.Host, sim => ((GameAttributes)sim.AttributeDB.FindObjectByName("Game")).MaxSimultaneousBuilds = 1, untilNextFrame: true);
            Cast(scene, "Build Two Depots");
            Assert.True(scene.StepUntil(() => scene.Finished.Count == 1));
            scene.Steps(5);
            Assert.Single(scene.Enqueued);
        });

        // The bunker's site takes 20 supplies, and its footprint's cells become unbuildable on the
        // map's layer of unbuildable cells; a second bunker ordered there is refused: no site, and
        // nothing taken.
        [Fact]
        public void APlacedBuildingsCellsBecomeUnbuildableAndASecondOrderThereIsRefused() => SessionSteps.InSession(Start(), scene =>
        {
            EntityBlueprint bunker = scene.Host.Database.GetObject<EntityBlueprint>("Bunker");
            RTSGameMap map = scene.Host.Map;
            Vector2 site = new Vector2(kSite.X, kSite.Z);
            Assert.True(scene.Read(() => ConstructionHelper.IsFoundationAreaBuildable(map, ConstructionLayer.Ground, site, bunker)));

            Cast(scene, "Build Bunker");
            Assert.True(scene.StepUntil(() => scene.Finished.Count == 1));
            Assert.Equal((Real)30, scene.Read(() => Supplies(scene)));
            Assert.False(scene.Read(() => ConstructionHelper.IsFoundationAreaBuildable(map, ConstructionLayer.Ground, site, bunker)));
            Assert.False(scene.Read(() => map.GetLayer<UnbuildableGridLayer<Sim>>().IsPositionBuildable(site, map.GridRect, ConstructionLayer.Ground)));
            Assert.True(scene.StepUntil(() => IsOrderDone(scene)));

            Cast(scene, "Build Bunker");
            Assert.True(scene.StepUntil(() => IsOrderDone(scene)));
            scene.Steps(5);
            Assert.Single(scene.Enqueued);
            Assert.Single(scene.Started);
            Assert.Equal((Real)30, scene.Read(() => Supplies(scene)));
        });

        // With 10 supplies left the bunker's 20 cannot be paid: its request waits on the worker,
        // nothing is taken and no site is placed; once the store holds 30 the bunker is paid and
        // built.
        [Fact]
        public void AConstructionTheStoreCannotPayWaitsAndIsPaidOnceTheStoreHoldsItsCost() => SessionSteps.InSession(Start(), scene =>
        {
            var fills = new ConcurrentQueue<float>();
            scene.Host.Controller.SimEventSystem.AddHandler<GetMaterialFillPercentageEvent>(e => fills.Enqueue(e.Payload.FillPercentage));
            SessionSteps.Run(scene.Host, sim => StoreHelper<Sim>.GetInventoryForEntity(scene.Commander, scene.Supplies).RemoveAmount(40), untilNextFrame: true);
            Cast(scene, "Build Bunker");
            Assert.True(scene.StepUntil(() => scene.Worker.Has<ConstructionQueueComponent>()));
            scene.Steps(10);
            Assert.Empty(scene.Enqueued);
            Assert.Equal((Real)10, scene.Read(() => Supplies(scene)));
            Assert.True(scene.Read(() => scene.Worker.GetComponent<ConstructionStateComponent>().State == ConstructionState.GatheringResources
                && scene.Worker.GetComponent<AbilityOrdersComponent>().ActiveOrderStack.Count == 1));

            SessionSteps.Run(scene.Host, sim => StoreHelper<Sim>.GetInventoryForEntity(scene.Commander, scene.Supplies).AddAmount(20), untilNextFrame: true);
            Assert.True(scene.StepUntil(() => scene.Finished.Count == 1));
            Assert.Single(scene.Enqueued);
            Assert.Equal((Real)10, scene.Read(() => Supplies(scene)));
            Assert.False(scene.Read(() => scene.Worker.Has<ConstructionStateComponent>()));
            // The presentation was told of the payment each frame: half held (10 of 20) while
            // waiting, then paid.
            float[] told = fills.ToArray();
            Assert.True(told.Length > 1);
            Assert.All(told[..^1], fill => Assert.Equal(0.5f, fill));
            Assert.Equal(1f, told[^1]);
        });
    }
}
