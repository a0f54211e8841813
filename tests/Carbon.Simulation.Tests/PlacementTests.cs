/*
 * Listens for construction-enqueued and building-state-change events, makes a Worker in one step,
 * casts the build ability and steps until a tower is enqueued. It then reads the tower's
 * BaseStateComponent inside a sim step and checks its position, angle, state, checksum and
 * animation. Finally, it checks that the sim heard exactly one state change and that the host side
 * saw the event too.
 */
using System.Collections.Concurrent;
using System.Linq;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // A placed building's base state (PlacementInitializer, under the construction attributes) in
    // a session of the example host over the shipped data: a Worker (made in a step, facing north,
    // 2 from the site) casts "Build Tower", whose tower (data 7700-7703) snaps to its
    // constructor's heading and whose blueprint places it under construction.
    [Collection(ExampleHostCollection.Name)]
    public class PlacementTests
    {
        /// <summary>
        /// Upper bound on frames stepped while waiting for the tower to be enqueued.
        /// </summary>
        private const int kMaxFrames = 60;

        [Fact]
        public void ABuildingPlacedByAConstructOrderGetsItsBaseStateAndThePresentationHearsItsState() => SessionSteps.InSession(host =>
        {
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            Entity<Sim> worker = default;
            var placed = new ConcurrentQueue<Entity<Sim>>();
            var heard = new ConcurrentQueue<(Carbon.Attributes.Suid ID, BuildingState State)>();
            // Both handlers are added before the worker is made and the ability cast, so the first
            // event cannot be missed.
            host.Controller.SimEventSystem.AddHandler<ConstructionEnqueuedEvent>(e => placed.Enqueue(e.QueuedEntityToConstruct));
            host.Controller.SimEventSystem.AddHandler<BuildingStateChange>(e => heard.Enqueue((e.ID, e.BuildingState)));
            SessionSteps.Run(host, sim =>
            {
                worker = sim.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
                {
                    Label = "Worker",
                    Blueprint = sim.AttributeDB.GetObject<EntityBlueprint>("Worker"),
                    LifetimeStage = EntityLifetimeStage.Completed,
                    CreationPayload = new SimCreationPayload { CommanderEntity = commander, ParentEntity = commander, HasPosition = true, Position = new Vector3(18, 0, 18), HasOrientation = true, Orientation = new Orientation2(new Degree(90)) },
                });
            }, untilNextFrame: true);

            SessionSteps.Cast(host, "Build Tower", worker, Target<Sim>.Create(new Vector3(18, 0, 20)));
            Assert.True(SessionSteps.StepUntil(host, () => !placed.IsEmpty, kMaxFrames));

            BaseStateComponent baseState = null;
            SessionSteps.Run(host, sim =>
            {
                // The tower is the first enqueued entity. TryPeek leaves it in the queue, and the
                // component is read inside a sim step.
                placed.TryPeek(out Entity<Sim> tower);
                baseState = tower.GetComponent<BaseStateComponent>();
            }, untilNextFrame: true);
            Assert.NotNull(baseState);
            // The target (18, 0, 20) gives a 2D position of (18, 20), taking X and Z.
            Assert.Equal(new Vector2(18, 20), baseState.Position);
            // A 0.1 degree band around the worker's 90 degree orientation, converted to double for
            // the range check.
            Assert.InRange((double)baseState.Angle, 89.9, 90.1);
            Assert.Equal(BuildingState.UnderConstruction, baseState.BuildingState);
            Assert.NotEqual(0, baseState.Checksum);
            Assert.Equal(AnimationState.Idle, baseState.AnimationState);

            var towerConstruction = host.Database.GetObject<ConstructionAttributes>("Tower construction");
            // Exactly one change is heard, under the id of the tower's construction attributes and
            // with the UnderConstruction state.
            Assert.Equal(new[] { (towerConstruction.ID, BuildingState.UnderConstruction) }, heard.ToArray());
            // EventsSeen is the host's own record, checked separately from the sim-side handler
            // above.
            Assert.True(host.WaitUntil(() => host.EventsSeen.Contains(nameof(BuildingStateChange)), SessionSteps.Timeout));
        });
    }
}
