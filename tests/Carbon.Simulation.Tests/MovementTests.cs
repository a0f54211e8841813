using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    // mover of speed 4 and ability orders, and the level's pathfinding texture blocks the cells of
    // columns 14-15, rows 6-10, between the scout and the points east of it. The scout's move, hold,
    // stop and get-in-range run the way the program runs actions (the Move ability's action on the
    // scout, the hold action, the stop and get-in-range goals added as their actions add them)
    // inside session steps.
    [Collection(ExampleHostCollection.Name)]
    public class MovementTests
    {
        private static readonly Real kStep = (Real)0.4; // speed 4 for a tick of 0.1 s
        private static readonly Real kTolerance = (Real)0.001;

        private static Entity<Sim> Scout(ExampleHost host)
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

        // The Move ability's action, executed for the scout towards the point.
        private static ActionStateContainer Move(ExampleHost host, Entity<Sim> scout, Vector2 point, out ActionBase action)
        {
            action = host.Database.GetObject<AbilityAttributes>("Move").OnCastActions.Resolved.Action;
            ActionStateContainer state = action.GetStateContainer();
            Assert.Equal(ActionResult.Executing, Poll(action, state, scout, point));
            return state;
        }

        private static ActionResult Poll(ActionBase action, ActionStateContainer state, Entity<Sim> scout, Vector2 point)
        {
            var context = new ActionContext { Principal = scout, Accessory = Target<Sim>.Create(new Vector3(point, Real.Zero)) };
            return action.Execute(state, ref context, null, new ActionThread());
        }

        private static ActionResult RunUntilDone(ExampleHost host, ActionBase action, ActionStateContainer state, Entity<Sim> scout, Vector2 point)
        {
            ActionResult result = ActionResult.Executing;
            DateTime end = DateTime.UtcNow + SessionSteps.Timeout;
            while (result == ActionResult.Executing && DateTime.UtcNow < end)
            {
                SessionSteps.Run(host, sim => result = Poll(action, state, scout, point), untilNextFrame: true);
            }
            return result;
        }

        [Fact]
        public void AMoveGoesAtTheScoutsSpeedAroundTheBlockedAreaAndStopsAtThePoint()
        {
            ExampleHost host = SessionSteps.StartSession();
            try
            {
                Entity<Sim> scout = Scout(host);
                var point = new Vector2(19, 8);
                ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
                Vector2 start = Vector2.Zero;
                ActionBase action = null;
                ActionStateContainer state = null;
                SessionSteps.Run(host, sim =>
                {
                    start = PositionComponent.GetPosition2(scout);
                    state = Move(host, scout, point, out action);
                });

                Assert.Equal(ActionResult.Success, RunUntilDone(host, action, state, scout, point));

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
                SessionSteps.Run(host, sim => { }, untilNextFrame: true);
                SessionSteps.Run(host, sim => Assert.Equal(point, PositionComponent.GetPosition2(scout)), untilNextFrame: true);
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        // Runs frames until the scout has moved the given number of times.
        private static void WaitForMoves(ExampleHost host, ConcurrentQueue<Vector2> positions, int count)
        {
            Assert.True(host.WaitUntil(() => positions.Count >= count, SessionSteps.Timeout));
        }

        private static Vector2 PositionAfterFrames(ExampleHost host, Entity<Sim> scout, int frames)
        {
            for (int i = 0; i < frames; ++i)
            {
                SessionSteps.Run(host, sim => { }, untilNextFrame: true);
            }
            Vector2 position = Vector2.Zero;
            SessionSteps.Run(host, sim => position = PositionComponent.GetPosition2(scout));
            return position;
        }

        [Fact]
        public void HoldKeepsTheScoutInPlace()
        {
            ExampleHost host = SessionSteps.StartSession();
            try
            {
                Entity<Sim> scout = Scout(host);
                var point = new Vector2(19, 8);
                ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
                ActionBase move = null;
                ActionStateContainer moveState = null;
                SessionSteps.Run(host, sim => moveState = Move(host, scout, point, out move));
                WaitForMoves(host, positions, 3);

                var hold = new HoldAction.State();
                SessionSteps.Run(host, sim => Assert.Equal(ActionResult.Executing, HoldAction.Execute(hold, scout, sim)));
                // The hold goal starts once the goals have left the current one.
                Vector2 held = PositionAfterFrames(host, scout, 3);

                Assert.Equal(held, PositionAfterFrames(host, scout, 5));
                Assert.NotEqual(point, held);
                SessionSteps.Run(host, sim =>
                {
                    Assert.Equal(ActionResult.Executing, HoldAction.Execute(hold, scout, sim));
                    Assert.Equal(ActionResult.Success, Poll(move, moveState, scout, point));
                    Assert.Same(HoldGoal.Instance, GoalsProcessor.GetCurrentGoal(scout));
                });
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        [Fact]
        public void StopEndsTheMoveBeforeThePoint()
        {
            ExampleHost host = SessionSteps.StartSession();
            try
            {
                Entity<Sim> scout = Scout(host);
                var point = new Vector2(19, 8);
                ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
                ActionBase move = null;
                ActionStateContainer moveState = null;
                SessionSteps.Run(host, sim => moveState = Move(host, scout, point, out move));
                WaitForMoves(host, positions, 3);

                // As the stop action does: the goals are left and the stop goal is queued.
                SessionSteps.Run(host, sim =>
                {
                    GoalsProcessor.ExitActiveGoalStack(scout, sim);
                    GoalsProcessor.AddGoal(scout, StopGoal.Instance);
                });

                Assert.Equal(ActionResult.Success, RunUntilDone(host, move, moveState, scout, point));
                Vector2 stopped = PositionAfterFrames(host, scout, 0);
                Assert.True((point - stopped).Magnitude > (Real)3, $"stopped at {stopped}");
                Assert.Equal(stopped, PositionAfterFrames(host, scout, 3));
                SessionSteps.Run(host, sim => Assert.Same(StopGoal.Instance, GoalsProcessor.GetCurrentGoal(scout)));
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        [Fact]
        public void AMoveIntoTheBlockedAreaEndsOnTheNearestFreeCellWithoutEnteringIt()
        {
            ExampleHost host = SessionSteps.StartSession();
            try
            {
                Entity<Sim> scout = Scout(host);
                var point = new Vector2((Real)14.5, (Real)8.5);
                ConcurrentQueue<Vector2> positions = FollowPositions(host, scout);
                ActionBase move = null;
                ActionStateContainer moveState = null;
                SessionSteps.Run(host, sim => moveState = Move(host, scout, point, out move));

                Assert.Equal(ActionResult.Success, RunUntilDone(host, move, moveState, scout, point));
                Assert.NotEmpty(positions);
                foreach (Vector2 position in positions)
                {
                    Assert.False(IsBlocked(position), $"{position} is in the blocked area");
                }
                Assert.Equal(new Vector2((Real)13.5, (Real)8.5), PositionAfterFrames(host, scout, 1));
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        // The map holds colliders: the scout (which has map collision) pushed through the blocked
        // area or off the map ends each frame outside them.
        [Fact]
        public void APushIntoTheBlockedAreaOrOffTheMapEndsEachFrameOutsideIt()
        {
            ExampleHost host = SessionSteps.StartSession();
            try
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
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }

        [Fact]
        public void GetInRangeStopsAtTheRangesEdgeOnTheWayAroundTheBlockedArea()
        {
            ExampleHost host = SessionSteps.StartSession();
            try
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
            }
            finally
            {
                SessionSteps.EndSession(host);
            }
        }
    }
}
