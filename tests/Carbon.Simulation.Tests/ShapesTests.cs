using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data.Collision;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Shapes in a session of the example host over the shipped data with a second player slot:
    // the scout of slot 0 sees 6 cells from (10, 8); slot 1 starts at (20, 8) with the data's
    // boxed loadout: a unit with a 4 by 2 box at (17, 8), 7 cells from the scout, a unit without
    // a shape at (10, 15), as far, and a mover with a box scaled twice at (40, 28).
    [Collection(ExampleHostCollection.Name)]
    public class ShapesTests
    {
        private static void RunInSession(Action<Sim.Simulation> step) =>
            SessionSteps.InSession(SessionSteps.StartChangedSession(data => SessionSteps.AddSecondSlot(data, "Enemy", "Human", 20, 8, 7504), 2), host => SessionSteps.Run(host, step));

        private static Entity<Sim> Named(Sim.Simulation sim, string blueprint)
        {
            var entities = new List<Entity<Sim>>();
            foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<PositionComponent>())
            {
                if (entity.DebugLabel == blueprint)
                {
                    entities.Add(entity);
                }
            }
            return entities.Single();
        }

        private static SpotState StateOf(Entity<Sim> unit, Entity<Sim> commander)
        {
            return unit.GetComponent<FogOfWarComponent>().GetCurrentSpotStateForCommander(commander);
        }

        [Fact]
        public void AUnitWithABoxShapeIsSeenEdgeToEdgeFromFartherThanItsCentre()
        {
            RunInSession(sim =>
            {
                Entity<Sim> boxed = Named(sim, "Boxed enemy");
                Entity<Sim> plain = Named(sim, "Enemy");
                Entity<Sim> scout = Named(sim, "Scout");

                // The 4 by 2 box reaches sqrt(5) from its centre.
                Assert.Equal(ShapeType.Box, boxed.GetComponent<ShapeComponent>().Shape.Type);
                Circle footprint = Shape.GetShape(boxed);
                Assert.Equal(new Vector2(17, 8), footprint.Center);
                Assert.Equal(Real.Sqrt(5), footprint.Radius);
                Assert.Null(plain.GetComponent<ShapeComponent>());

                // Both centres stand 7 cells from the scout, beyond its 6: the box's edge is within.
                Assert.Equal(SpotState.Spotted, StateOf(boxed, sim.LocalCommander));
                Assert.Equal(SpotState.Hidden, StateOf(plain, sim.LocalCommander));
                Assert.True(DistanceChecks.EdgeToEdge.InRange2D(scout, boxed, 5));
                Assert.False(DistanceChecks.EdgeToEdge.InRange2D(scout, plain, 5));
            });
        }

        [Fact]
        public void TheSizeMultiplierScalesTheBoxAndItsOriginAndAMoversShapeIsTurnedAtRandom()
        {
            RunInSession(sim =>
            {
                Shape rover = Named(sim, "Boxed rover").GetComponent<ShapeComponent>().Shape;
                Shape boxed = Named(sim, "Boxed enemy").GetComponent<ShapeComponent>().Shape;

                // A 2 by 2 box 1 off the position, scaled twice: 4 by 4, 2 off, its corner at (4, 2).
                Assert.Equal(Real.Sqrt(20), rover.Radius);
                Assert.True(rover.Rotation > Real.Zero && rover.Rotation < Real.TwoPi);
                // A unit that does not move keeps its shape as the data gives it.
                Assert.Equal(Real.Zero, boxed.Rotation);
            });
        }
    }
}
