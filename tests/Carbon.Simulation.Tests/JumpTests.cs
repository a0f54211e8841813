using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Jumps in sessions of the example host with the shipped data: the scout (at 10, 8 on the
    // ground, a mover of speed 4, tagged with the game's jump tag) has the ability "Jump", whose
    // action waits 0.2 s winding up, flies to the point at the mover's speed on an arc that peaks 2
    // over the start (from 4 away on), and recovers 0.2 s. The level's pathfinding texture blocks
    // columns 14-15, rows 6-10. The player's AbilityCommand orders the jump; the jump processor
    // drives the jump states, and the events it and the states post are heard on the simulation's
    // event system (with the jump state the scout is in as each one is posted).
    [Collection(ExampleHostCollection.Name)]
    public class JumpTests
    {
        private sealed class JumpLog
        {
            public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<Vector3> Positions = new ConcurrentQueue<Vector3>();
        }

        private static Entity<Sim> Scout(ExampleHost host)
        {
            Entity<Sim> scout = Entity<Sim>.None;
            SessionSteps.Run(host, sim => scout = BuffsTests.Scout(sim));
            Assert.True(scout.IsValid);
            return scout;
        }

        private static string State(Entity<Sim> scout)
        {
            JumpStateBase state = scout.GetComponent<JumpComponent>()?.CurrentState;
            return state == null ? "none" : state.GetType().Name;
        }

        private static JumpLog Follow(ExampleHost host, Entity<Sim> scout)
        {
            var log = new JumpLog();
            IEventReceiver events = host.Controller.SimEventSystem;
            events.AddHandler<JumpStartedEvent>(e => log.Events.Enqueue("Started " + State(scout)));
            events.AddHandler<JumpLaunchedEvent>(e => log.Events.Enqueue("Launched " + State(scout)));
            events.AddHandler<JumpApexReachedEvent>(e => log.Events.Enqueue("Apex " + State(scout)));
            events.AddHandler<JumpLandedEvent>(e => log.Events.Enqueue("Landed " + State(scout)));
            events.AddHandler<JumpCompletedEvent>(e => log.Events.Enqueue("Completed " + State(scout)));
            events.AddHandler<PositionChangedEvent>(e =>
            {
                if (e.Entity == scout)
                {
                    log.Positions.Enqueue(e.NewPosition);
                }
            });
            return log;
        }

        // Orders the jump; returns once it has started.
        private static void Jump(ExampleHost host, Entity<Sim> scout, JumpLog log, Vector2 point)
        {
            SessionSteps.Cast(host, "Jump", scout, Target<Sim>.Create(new Vector3(point, Real.Zero)));
            Assert.True(host.WaitUntil(() => !log.Events.IsEmpty, SessionSteps.Timeout));
        }

        // Runs frames until the scout has no jump and no order left; returns where it stands.
        private static Vector3 RunUntilDone(ExampleHost host, Entity<Sim> scout)
        {
            Vector3 position = Vector3.Zero;
            SessionSteps.RunUntil(host, sim =>
            {
                position = PositionComponent.GetPosition3(scout);
                return !scout.HasComponent<JumpComponent>() && SessionSteps.Orders(scout) == 0;
            });
            return position;
        }

        private static readonly string[] kJumpEvents =
        {
            "Started none",
            "Launched WindupJumpState",
            "Apex InflightJumpState",
            "Landed InflightJumpState",
            "Completed RecoveryJumpState",
        };

        [Fact]
        public void AJumpLiftsTheScoutAndLandsItAtThePointThroughTheJumpStates() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            JumpLog log = Follow(host, scout);
            Jump(host, scout, log, new Vector2(10, 14));

            Vector3 landed = RunUntilDone(host, scout);
            Assert.Equal(new Vector3(new Vector2(10, 14), Real.Zero), landed);
            Assert.Equal(kJumpEvents, log.Events.ToArray());

            // In flight the scout rises to about the arc's peak over the ground and comes
            // back down on it, going north all the way.
            Vector3[] flight = log.Positions.ToArray();
            Real peak = flight.Max(p => p.Y);
            Assert.True(peak > (Real)1.8 && peak <= (Real)2.2, $"peak {peak}");
            int top = Array.FindIndex(flight, p => p.Y == peak);
            Assert.True(flight.Take(top + 1).Zip(flight.Skip(1).Take(top), (a, b) => a.Y < b.Y).All(rises => rises));
            Assert.True(flight.Skip(top).Zip(flight.Skip(top + 1), (a, b) => a.Y >= b.Y).All(falls => falls));
            Assert.True(flight.Zip(flight.Skip(1), (a, b) => a.Z < b.Z && a.X == 10).All(north => north));
            Assert.Equal(landed, flight.Last());
        });

        // The flight ends where the map holds the scout: a jump into the blocked area lands it
        // on the ground before the area's west side, and the jump still recovers and completes.
        [Fact]
        public void AJumpIntoTheBlockedAreaLandsOnTheGroundOutsideIt() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            JumpLog log = Follow(host, scout);
            Jump(host, scout, log, new Vector2((Real)14.5, (Real)8.5));

            Vector3 landed = RunUntilDone(host, scout);
            Assert.True(landed.X < 14 && landed.X > 13, $"landed at {landed}");
            Assert.Equal(Real.Zero, landed.Y);
            Assert.Equal(new[] { "Landed InflightJumpState", "Completed RecoveryJumpState" }, log.Events.Skip(3).ToArray());
        });

        // Two entities reach their apex before the events are handled: each event keeps its own.
        [Fact]
        public void EachApexEventKeepsItsOwnJumpingEntity()
        {
            var entities = new EntitySystem<Sim>(8, 4);
            Entity<Sim> first = entities.CreateEntity("first");
            Entity<Sim> second = entities.CreateEntity("second");

            JumpApexReachedEvent firstApex = JumpApexReachedEvent.GetEvent(first);
            JumpApexReachedEvent secondApex = JumpApexReachedEvent.GetEvent(second);
            Assert.Equal(first, firstApex.JumpingEntity);
            Assert.Equal(second, secondApex.JumpingEntity);
        }

        // With the jump's action provider (listed before the ability) named "Jump" too, the
        // ability of that name is found and cast.
        [Fact]
        public void AnAbilityNamedLikeAnActionProviderIsCast() => SessionSteps.InSession(SessionSteps.StartChangedSession(data =>
            data.First(e => (string)e["name"] == "Scout jump")["name"] = "Jump"), host =>
        {
            Entity<Sim> scout = Scout(host);
            Jump(host, scout, Follow(host, scout), new Vector2(10, 14));

            Assert.Equal(new Vector3(new Vector2(10, 14), Real.Zero), RunUntilDone(host, scout));
        });
    }
}
