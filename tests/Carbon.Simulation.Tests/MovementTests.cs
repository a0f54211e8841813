using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
    // Units move, in sessions of the example host with the shipped data: the scout (at 10, 8) has a
    // mover of speed 4, ability orders and the abilities Move, Hold and Stop, and the level's
    // pathfinding texture blocks the cells of columns 14-15, rows 6-10, between the scout and the
    // points east of it. The player's AbilityCommand orders the scout; an order that should take
    // over from the running one is given with ClearAndEnqueue.
    // Get-in-range runs its goal as its action adds it.
    [Collection(ExampleHostCollection.Name)]
    public class MovementTests
    {
        private static readonly Real kStep = (Real)0.4; // speed 4 for a tick of 0.1 s
        private static readonly Real kTolerance = (Real)0.001;

        internal static Entity<Sim> Scout(ExampleHost host)
        {
            Entity<Sim> scout = Entity<Sim>.None;
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<MovementStateComponent>())
            {
                Assert.Equal(Entity<Sim>.None, scout);
                scout = entity;
            }
            Assert.NotEqual(Entity<Sim>.None, scout);
            return scout;
        }

        private static bool IsBlocked(Vector2 position)
        {
            return position.X >= 14 && position.X < 16 && position.Y >= 6 && position.Y < 11;
        }

        // The scout's positions, one per tick it moved, as the simulation posts them.
        private static ConcurrentQueue<Vector2> FollowPositions(ExampleHost host, Entity<Sim> scout)
        {
            var positions = new ConcurrentQueue<Vector2>();
            host.Controller.SimEventSystem.AddHandler<PositionChangedEvent>(e =>
            {
                if (e.Entity == scout)
                {
                    positions.Enqueue(e.NewPosition.XZ);
                }
            });
            return positions;
        }

        // The player's command: the scout casts the named ability at the point (or with no target);
        // returns once the command has become the scout's order.
        private static void Command(ExampleHost host, Entity<Sim> scout, string ability, Vector2? point = null, OrderQueueOption queueOption = OrderQueueOption.Enqueue)
        {
            Target<Sim>[] targets = point.HasValue ? new[] { Target<Sim>.Create(new Vector3(point.Value, Real.Zero)) } : new Target<Sim>[0];
            SessionSteps.Cast(host, host.Database.GetObject<AbilityAttributes>(ability), new[] { scout }, targets, untilOrdered: true, queueOption);
        }

        // Runs frames until the scout has no orders left and stands idle.
        private static void RunUntilDone(ExampleHost host, Entity<Sim> scout)
        {
            SessionSteps.RunUntil(host, sim => SessionSteps.Orders(scout) == 0 && EntityStateHelper.IsIdling(scout, IdleConditionsFilter.Movement));
        }

        [Fact]
        public void AMoveGoesAtTheScoutsSpeedAroundTheBlockedAreaAndStopsAtThePoint() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            var point = new Vector2(19, 8);
            ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
            Vector2 start = Vector2.Zero;
            SessionSteps.Run(host, sim => start = PositionComponent.GetPosition2(scout));
            Command(host, scout, "Move", point);

            RunUntilDone(host, scout);

            var path = new List<Vector2> { start };
            path.AddRange(positions);
            Assert.Equal(new Vector2(10, 8), start);
            Assert.Equal(point, path[path.Count - 1]);
            Real travelled = Real.Zero;
            for (int i = 1; i < path.Count; ++i)
            {
                Real step = (path[i] - path[i - 1]).Magnitude;
                // Every tick but the last covers the speed's distance (a corner cuts the chord a little).
                Assert.True(step <= kStep + kTolerance, $"step {i} is {step}");
                Assert.True(i == path.Count - 1 || step >= kStep - (Real)0.1, $"step {i} is {step}");
                Assert.False(IsBlocked(path[i]), $"{path[i]} is in the blocked area");
                travelled += step;
            }
            // The straight line (9) crosses the blocked area; the way around it is longer.
            Assert.True(travelled > (Real)10, $"travelled {travelled}");

            // Arrived, the scout stays.
            SessionSteps.Steps(host, 1);
            SessionSteps.Run(host, sim => Assert.Equal(point, PositionComponent.GetPosition2(scout)), untilNextFrame: true);
        });

        // A point off the 64 by 64 map gives way to the nearest cell on it: the scout ends at the
        // map's east edge by the point's row.
        [Fact]
        public void AMoveToAPointOffTheMapEndsAtTheNearestEdge() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            Command(host, scout, "Move", new Vector2(80, 8));

            RunUntilDone(host, scout);

            Vector2 end = Vector2.Zero;
            SessionSteps.Run(host, sim => end = PositionComponent.GetPosition2(scout));
            Assert.True(end.X > 62 && end.X < 64 && end.Y > 7 && end.Y < 9, $"ended at {end}");
        });

        private static Vector2 PositionAfterFrames(ExampleHost host, Entity<Sim> scout, int frames)
        {
            SessionSteps.Steps(host, frames);
            Vector2 position = Vector2.Zero;
            SessionSteps.Run(host, sim => position = PositionComponent.GetPosition2(scout));
            return position;
        }

        // The scout is ordered to the point and, once it has moved three times, ordered the
        // ability (at the second point, or with no target) in place of the move.
        private static (Entity<Sim> Scout, ConcurrentQueue<Vector2> Positions) InterruptMove(ExampleHost host, Vector2 point, string ability, Vector2? abilityPoint = null)
        {
            Entity<Sim> scout = Scout(host);
            ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
            Command(host, scout, "Move", point);
            Assert.True(host.WaitUntil(() => positions.Count >= 3, SessionSteps.Timeout));

            Command(host, scout, ability, abilityPoint, OrderQueueOption.ClearAndEnqueue);
            return (scout, positions);
        }

        [Fact]
        public void HoldKeepsTheScoutInPlace() => SessionSteps.InSession(host =>
        {
            var point = new Vector2(19, 8);
            Entity<Sim> scout = InterruptMove(host, point, "Hold").Scout;
            // The hold goal starts once the goals have left the current one.
            Vector2 held = PositionAfterFrames(host, scout, 3);
            Assert.NotEqual(point, held);
            Assert.Equal(held, PositionAfterFrames(host, scout, 5));

            // A move ordered while the scout holds waits behind the hold.
            Command(host, scout, "Move", point);
            Assert.Equal(held, PositionAfterFrames(host, scout, 5));
            SessionSteps.Run(host, sim =>
            {
                Assert.Equal(2, SessionSteps.Orders(scout));
                Assert.Same(HoldGoal.Instance, GoalsProcessor.GetCurrentGoal(scout));
            });

            // A move that replaces the hold (and the move behind it) takes the scout to its point.
            var other = new Vector2(10, 3);
            Command(host, scout, "Move", other, OrderQueueOption.ClearAndEnqueue);
            RunUntilDone(host, scout);
            Assert.Equal(other, PositionAfterFrames(host, scout, 0));
        });

        [Fact]
        public void StopEndsTheMoveBeforeThePoint() => SessionSteps.InSession(host =>
        {
            var point = new Vector2(19, 8);
            Entity<Sim> scout = InterruptMove(host, point, "Stop").Scout;

            RunUntilDone(host, scout);
            Vector2 stopped = PositionAfterFrames(host, scout, 0);
            Assert.True((point - stopped).Magnitude > (Real)3, $"stopped at {stopped}");
            Assert.Equal(stopped, PositionAfterFrames(host, scout, 3));
            SessionSteps.Run(host, sim => Assert.Same(StopGoal.Instance, GoalsProcessor.GetCurrentGoal(scout)));
        });

        [Fact]
        public void AMoveThatReplacesTheRunningMoveTakesTheScoutToItsPointInstead() => SessionSteps.InSession(host =>
        {
            var other = new Vector2(6, 8);
            (Entity<Sim> scout, ConcurrentQueue<Vector2> positions) = InterruptMove(host, new Vector2(19, 8), "Move", other);

            RunUntilDone(host, scout);
            Assert.Equal(other, PositionAfterFrames(host, scout, 0));
            // It turned back before it came near the blocked area on the way to the first point.
            Assert.All(positions, position => Assert.True(position.X < 12, $"went east to {position}"));
        });

        [Fact]
        public void AMoveIntoTheBlockedAreaEndsOnTheNearestFreeCellWithoutEnteringIt() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            var point = new Vector2((Real)14.5, (Real)8.5);
            ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
            Command(host, scout, "Move", point);

            RunUntilDone(host, scout);
            Assert.NotEmpty(positions);
            foreach (Vector2 position in positions)
            {
                Assert.False(IsBlocked(position), $"{position} is in the blocked area");
            }
            Assert.Equal(new Vector2((Real)13.5, (Real)8.5), PositionAfterFrames(host, scout, 1));
        });

        // The map holds colliders: the scout (which has map collision) pushed through the blocked
        // area or off the map ends each frame outside them.
        [Fact]
        public void APushIntoTheBlockedAreaOrOffTheMapEndsEachFrameOutsideIt() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            foreach (Vector2 push in new[] { new Vector2(6, 0), new Vector2(-16, 0) })
            {
                SessionSteps.Run(host, sim => sim.Post(DisplaceEntityEvent.GetEvent(scout, (Real)10, push, null)), untilNextFrame: true);
                Vector2 position = Vector2.Zero;
                bool pushed = true;
                DateTime end = DateTime.UtcNow + SessionSteps.Timeout;
                while (pushed && DateTime.UtcNow < end)
                {
                    SessionSteps.Run(host, sim =>
                    {
                        position = PositionComponent.GetPosition2(scout);
                        pushed = scout.HasComponent<DisplacementComponent>();
                    }, untilNextFrame: true);
                    Assert.False(IsBlocked(position), $"{position} is in the blocked area");
                    Assert.True(position.X >= 0, $"{position} is off the map");
                }
                Assert.False(pushed);
                Assert.True(push.X < 0 || position.X < 14, $"pushed east to {position}");
            }

            // Pushed east, the scout stopped at the wall's west side; pushed west, at the map's edge.
            Vector2 stopped = PositionAfterFrames(host, scout, 1);
            Assert.True(stopped.X >= 0 && stopped.X < (Real)0.01, $"ended at {stopped}");
        });

        [Fact]
        public void GetInRangeStopsAtTheRangesEdgeOnTheWayAroundTheBlockedArea() => SessionSteps.InSession(host =>
        {
            Entity<Sim> scout = Scout(host);
            var point = new Vector2(19, 8);
            ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
            var results = new ConcurrentQueue<GoalResult>();
            // As the get-in-range action adds its goal, once the scout's current goal is left.
            SessionSteps.Run(host, sim =>
            {
                GoalsProcessor.ExitActiveGoalStack(scout, sim);
                GoalsProcessor.AddGoal(scout, GetInRangeGoal.ReserveWithRange(Target<Sim>.Create(new Vector3(point, Real.Zero)), Real.Zero, (Real)3, (entity, result) => results.Enqueue(result)));
            });

            Assert.True(host.WaitUntil(() => !results.IsEmpty, SessionSteps.Timeout));
            Vector2 end = PositionAfterFrames(host, scout, 1);
            Real distance = (point - end).Magnitude;
            Assert.True(distance <= 3 + kTolerance && distance > (Real)2.5, $"stopped {distance} from the point");
            foreach (Vector2 position in positions)
            {
                Assert.False(IsBlocked(position), $"{position} is in the blocked area");
            }
            Assert.Equal(end, PositionAfterFrames(host, scout, 3));
        });

        // A point over a flat cell takes in its raised east neighbour: halfway across, a quarter up, 0.375.
        [Fact]
        public void TheGroundHeightBetweenCellsBlendsTheRaisedNeighbour()
        {
            var gridRect = new Carbon.Core.Grid.GridRect(2, 2, Real.One, Vector2.Zero);
            var layer = new HeightGridLayer(gridRect, Real.One);
            layer.SetHeight(1, Real.One, new Vector3(Real.Zero, Real.One, Real.Zero), new Carbon.Core.Grid.GridCellID(1, 0));
            Assert.Equal((Real)0.375, layer.GetHeight(gridRect, new Vector2((Real)0.5, (Real)0.25)));
        }
    }
}
