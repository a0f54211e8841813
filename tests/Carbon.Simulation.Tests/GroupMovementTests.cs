using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    // Group and special movement in sessions of the example host over the shipped data: the scout
    // (at 10, 8, a mover of speed 4) and the units the tests make beside it. Actions are queued
    // as built code queues them (ActionHelper.TryExecuteAction posts EnqueueActionEvent) and run by
    // the action collection; orders are the player's AbilityCommand.
    [Collection(ExampleHostCollection.Name)]
    public class GroupMovementTests
    {
        private static readonly Real kTolerance = (Real)0.01;

        private static Entity<Sim> Scout(ExampleHost host)
        {
            Entity<Sim> scout = Entity<Sim>.None;
            SessionSteps.Run(host, sim => scout = BuffsTests.Scout(sim));
            Assert.True(scout.IsValid);
            return scout;
        }

        private static Vector2 Position(ExampleHost host, Entity<Sim> entity)
        {
            Vector2 position = Vector2.Zero;
            SessionSteps.Run(host, sim => position = PositionComponent.GetPosition2(entity));
            return position;
        }

        private static void Queue(ExampleHost host, Entity<Sim> principal, string action, Target<Sim> accessory)
        {
            SessionSteps.Run(host, sim => Assert.True(ActionHelper.TryExecuteAction(principal, accessory, host.Database.GetObject<ActionProviderBase>(action), sim)), untilNextFrame: true);
        }

        private static void AssertNear(Vector2 expected, Vector2 actual)
        {
            Assert.True((expected - actual).Magnitude <= kTolerance, $"expected {expected}, was {actual}");
        }

        private static Entity<Sim> Make(ExampleHost host, string blueprint, Vector2 position)
        {
            Entity<Sim> entity = Entity<Sim>.None;
            SessionSteps.Run(host, sim => entity = SessionSteps.Make(sim, host.Controller.LocalSimCommander, blueprint, position), untilNextFrame: true);
            return entity;
        }

        // The player's command: the casters cast the named ability at the target; returns once it
        // has become their order.
        private static void Command(ExampleHost host, IEnumerable<Entity<Sim>> casters, string ability, Target<Sim> target)
        {
            SessionSteps.Cast(host, host.Database.GetObject<AbilityAttributes>(ability), casters, new[] { target }, untilOrdered: true);
        }

        private static Target<Sim> Point(Real x, Real y) => Target<Sim>.Create(new Vector3(new Vector2(x, y), Real.Zero));

        // "Shove" pushes its principal 4 away from the origin (its accessory) along the line from
        // it; "Shove out to range" pushes it out to 6 from the origin (both at 4 a tick).
        [Fact]
        public void ADisplacementPushesTheUnitByTheActionsDistance() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            Assert.Equal(new Vector2(10, 8), Position(host, scout));

            Queue(host, scout, "Shove", Target<Sim>.Create(new Vector3(new Vector2(12, 8), Real.Zero)));
            SessionSteps.RunUntil(host, sim => !scout.HasComponent<DisplacementComponent>());
            AssertNear(new Vector2(6, 8), Position(host, scout));

            // 2 from the origin now, pushed out to 6 from it: 4 further along the line.
            Queue(host, scout, "Shove out to range", Target<Sim>.Create(new Vector3(new Vector2(6, 10), Real.Zero)));
            SessionSteps.RunUntil(host, sim => !scout.HasComponent<DisplacementComponent>());
            AssertNear(new Vector2(6, 4), Position(host, scout));

            // Already out of range, the unit stays.
            Queue(host, scout, "Shove out to range", Target<Sim>.Create(new Vector3(new Vector2(6, 11), Real.Zero)));
            SessionSteps.Run(host, sim => Assert.False(scout.HasComponent<DisplacementComponent>()), untilNextFrame: true);
            AssertNear(new Vector2(6, 4), Position(host, scout));
        });

        // The teleport action ("Teleport") puts the unit at the centre of its target's free cell
        // through its request (TeleportEntityRequestEvent) the next time the moves are applied,
        // and stops the move it was on.
        [Fact]
        public void ATeleportPutsTheUnitAtItsTargetAndEndsItsMove() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            var centre = new Vector2((Real)30.5, (Real)30.5);
            var teleported = new ConcurrentQueue<Vector2>();
            host.Controller.SimEventSystem.AddHandler<PositionChangedEvent>(e =>
            {
                if (e.Entity == scout)
                {
                    teleported.Enqueue(e.NewPosition.XZ);
                }
            });
            SessionSteps.Run(host, sim =>
            {
                MoveOrderPayloadProcessor.AddMoveOrderPayload(scout, MoveOrderPayload.Reserve(new Vector2(10, 20), MoveOrderType.BasicMove, null));
            }, untilNextFrame: true);
            Queue(host, scout, "Teleport", Point(30, 30));

            Assert.Equal(centre, Position(host, scout));
            Assert.Contains(centre, teleported);
            SessionSteps.Steps(host, 1);
            SessionSteps.Run(host, sim => Assert.True(EntityStateHelper.IsIdling(scout, IdleConditionsFilter.Movement)));
            Assert.Equal(centre, Position(host, scout));
        });

        // A flyer (its height tier offset 3, on the flat map's tier 0: height 1.5) rises while it
        // moves; knocked down ("Knock down") it keeps a zero offset and comes down to the ground
        // on its next move, and the action's undo lifts it again.
        [Fact]
        public void AKnockdownBringsAFlyerToTheGroundUntilItsUndone() => SessionSteps.InSession(host =>
        {
            Entity<Sim> flyer = Make(host, "Flyer", new Vector2(10, 12));
            Func<Real> height = () => flyer.GetComponent<PositionComponent>().Position3.Y;
            SessionSteps.Run(host, sim => MoveOrderPayloadProcessor.AddMoveOrderPayload(flyer, MoveOrderPayload.Reserve(new Vector2(20, 12), MoveOrderType.BasicMove, null)), untilNextFrame: true);
            SessionSteps.RunUntil(host, sim => height() == Real.One + Real.Half);

            ActionProviderBase knockdown = host.Database.GetObject<ActionProviderBase>("Knock down");
            ActionStateContainer state = null;
            SessionSteps.Run(host, sim =>
            {
                state = knockdown.Action.GetStateContainer();
                Assert.Equal(ActionResult.Success, ByHand.Run(sim, knockdown, state, flyer, new ActionThread()));
            }, untilNextFrame: true);
            SessionSteps.Run(host, sim => MoveOrderPayloadProcessor.AddMoveOrderPayload(flyer, MoveOrderPayload.Reserve(new Vector2(10, 12), MoveOrderType.BasicMove, null)), untilNextFrame: true);
            SessionSteps.RunUntil(host, sim => height() == Real.Zero);
            Assert.Equal(RTSCollisionLayer.Ground, flyer.GetComponent<RTSCollision>().ActiveCollisionLayer);

            SessionSteps.Run(host, sim => Assert.True(ActionHelper.TryUndo(knockdown.Action, state)), untilNextFrame: true);
            SessionSteps.Run(host, sim => MoveOrderPayloadProcessor.AddMoveOrderPayload(flyer, MoveOrderPayload.Reserve(new Vector2(20, 12), MoveOrderType.BasicMove, null)), untilNextFrame: true);
            SessionSteps.RunUntil(host, sim => height() == Real.One + Real.Half);
        });

        // "Follow" keeps the follower within 2 of its leader once it closes in, and it sets off
        // again once the leader is more than 3 away; both move at 4 a second (0.4 a tick).
        [Fact]
        public void AFollowerKeepsWithinItsFollowDistanceWhileTheLeaderMoves() => SessionSteps.InSession(host =>
        {
            Entity<Sim> follower = Scout(host);
            Entity<Sim> leader = Make(host, "Scout", new Vector2(10, 14));

            Command(host, new[] { follower }, "Follow", Target<Sim>.Create(leader));
            // The follower closes in to 2 from the leader and waits there.
            SessionSteps.RunUntil(host, sim => GoalsProcessor.GetCurrentGoal(follower) is FollowGoal
                && (PositionComponent.GetPosition2(leader) - PositionComponent.GetPosition2(follower)).Magnitude <= 2 + kTolerance
                && EntityStateHelper.IsIdling(follower, IdleConditionsFilter.Movement));
            Vector2 waited = Position(host, follower);
            Assert.True(waited.Y > 11, $"waited at {waited}");

            Command(host, new[] { leader }, "Move", Point(10, 30));
            var distances = new List<Real>();
            bool leaderArrived = false;
            DateTime end = DateTime.UtcNow + SessionSteps.Timeout;
            while (!leaderArrived && DateTime.UtcNow < end)
            {
                SessionSteps.Run(host, sim =>
                {
                    distances.Add((PositionComponent.GetPosition2(leader) - PositionComponent.GetPosition2(follower)).Magnitude);
                    leaderArrived = (PositionComponent.GetPosition2(leader) - new Vector2(10, 30)).Magnitude <= kTolerance;
                }, untilNextFrame: true);
            }
            Assert.True(leaderArrived);
            // Behind by at most the maximum distance and the tick it takes to set off.
            Assert.All(distances, distance => Assert.True(distance <= 3 + (Real)0.4 + kTolerance, $"{distance} behind"));
            Assert.Contains(distances, distance => distance > 2 + kTolerance);

            // The leader stopped: the follower ends within 2 of it, still following.
            SessionSteps.RunUntil(host, sim => EntityStateHelper.IsIdling(follower, IdleConditionsFilter.Movement)
                && (PositionComponent.GetPosition2(leader) - PositionComponent.GetPosition2(follower)).Magnitude <= 2 + kTolerance);
            SessionSteps.Run(host, sim => Assert.IsType<FollowGoal>(GoalsProcessor.GetCurrentGoal(follower)));
        });

        // Troopers (radius 0.5, kept 0.25 further apart in formation) ordered together with
        // "Formation move" keep their places relative to one another around the point, none
        // overlapping another; alone, a trooper goes to the point itself.
        [Fact]
        public void ThreeUnitsOrderedToOnePointEndAroundItWithoutOverlapping() => SessionSteps.InSession(host =>
        {
            var troopers = new[]
            {
                Make(host, "Trooper", new Vector2(20, 20)),
                Make(host, "Trooper", new Vector2(20, 21)),
                Make(host, "Trooper", new Vector2(21, 20)),
            };
            var point = new Vector2(30, 20);
            Command(host, troopers, "Formation move", Point(point.X, point.Y));
            SessionSteps.RunUntil(host, sim => troopers.All(trooper => SessionSteps.Orders(trooper) == 0 && EntityStateHelper.IsIdling(trooper, IdleConditionsFilter.Movement)));

            Vector2[] ends = troopers.Select(trooper => Position(host, trooper)).ToArray();
            Vector2 center = (ends[0] + ends[1] + ends[2]) / 3;
            Assert.True((center - point).Magnitude <= (Real)0.5, $"the group's centre is {center}");
            for (int i = 0; i < ends.Length; ++i)
            {
                Assert.True((ends[i] - point).Magnitude <= 2, $"trooper {i} ended at {ends[i]}");
                for (int j = i + 1; j < ends.Length; ++j)
                {
                    Real apart = (ends[i] - ends[j]).Magnitude;
                    Assert.True(apart >= (Real)1.5 - kTolerance, $"troopers {i} and {j} are {apart} apart");
                }
            }

            Entity<Sim> alone = Make(host, "Trooper", new Vector2(20, 30));
            Command(host, new[] { alone }, "Formation move", Point(30, 30));
            SessionSteps.RunUntil(host, sim => SessionSteps.Orders(alone) == 0 && EntityStateHelper.IsIdling(alone, IdleConditionsFilter.Movement));
            AssertNear(new Vector2(30, 30), Position(host, alone));
        });

        // The rail runner (a mover of speed 4) follows the level's spline 1 through (20, 40),
        // (25, 40), (30, 45) and (35, 45) from where it is made, at its start.
        [Fact]
        public void AUnitOnASplineReachesItsEnd() => SessionSteps.InSession(host =>
        {
            var positions = new ConcurrentQueue<Vector2>();
            Entity<Sim> runner = Entity<Sim>.None;
            SessionSteps.Run(host, sim =>
            {
                runner = SessionSteps.Make(sim, host.Controller.LocalSimCommander, "Rail runner", new Vector2(20, 40));
                sim.AddHandler<PositionChangedEvent>(e =>
                {
                    if (e.Entity == runner)
                    {
                        positions.Enqueue(e.NewPosition.XZ);
                    }
                });
            });

            var end = new Vector2(35, 45);
            SessionSteps.RunUntil(host, sim => (PositionComponent.GetPosition2(runner) - end).Magnitude <= kTolerance);

            // On its way it passes the spline's points, no faster than its speed.
            var path = new List<Vector2> { new Vector2(20, 40) };
            path.AddRange(positions);
            for (int i = 1; i < path.Count; ++i)
            {
                Assert.True((path[i] - path[i - 1]).Magnitude <= (Real)0.4 + kTolerance, $"step {i} from {path[i - 1]} to {path[i]}");
            }
            foreach (Vector2 point in new[] { new Vector2(25, 40), new Vector2(30, 45) })
            {
                Assert.Contains(path, position => (position - point).Magnitude <= (Real)0.4);
            }

            // At the end it stays.
            SessionSteps.Steps(host, 1);
            AssertNear(end, Position(host, runner));
        });

        // "Place markers" spawns two markers around its target, 2 east and 3 south of it, for the
        // scout's commander.
        [Fact]
        public void ASpawnActionCreatesItsEntitiesAtTheirOffsets() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            Queue(host, scout, "Place markers", Point(30, 30));

            var markers = new List<Vector2>();
            SessionSteps.Run(host, sim =>
            {
                foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<PositionComponent>())
                {
                    if (entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint?.Name == "Marker")
                    {
                        markers.Add(PositionComponent.GetPosition2(entity));
                        Assert.Equal(CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(scout), CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity));
                    }
                }
            });
            Assert.Equal(2, markers.Count);
            Assert.Contains(new Vector2(32, 30), markers);
            Assert.Contains(new Vector2(30, 27), markers);
        });

        // Following never ends by itself: an order queued behind it takes over, and a follow
        // whose leader is gone ends with its order.
        [Fact]
        public void AFollowGivesWayToAQueuedOrderAndEndsWithItsLeader() => SessionSteps.InSession(host =>
        {
            Entity<Sim> follower = Scout(host);
            Entity<Sim> leader = Make(host, "Scout", new Vector2(10, 14));
            Command(host, new[] { follower }, "Follow", Target<Sim>.Create(leader));
            SessionSteps.RunUntil(host, sim => GoalsProcessor.GetCurrentGoal(follower) is FollowGoal);

            Command(host, new[] { follower }, "Move", Point(4, 8));
            SessionSteps.RunUntil(host, sim => SessionSteps.Orders(follower) == 0 && EntityStateHelper.IsIdling(follower, IdleConditionsFilter.Movement));
            AssertNear(new Vector2(4, 8), Position(host, follower));

            Command(host, new[] { follower }, "Follow", Target<Sim>.Create(leader));
            SessionSteps.RunUntil(host, sim => GoalsProcessor.GetCurrentGoal(follower) is FollowGoal);
            SessionSteps.Run(host, sim => sim.Post(TriggerEntityDespawnEvent.GetEvent(leader)), untilNextFrame: true);
            SessionSteps.RunUntil(host, sim => SessionSteps.Orders(follower) == 0 && !(GoalsProcessor.GetCurrentGoal(follower) is FollowGoal));
        });
    }
}
