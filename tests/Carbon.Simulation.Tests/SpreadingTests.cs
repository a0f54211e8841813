/*
 * Runs SpreadingProcessor once over movers in a bare entity process, without a session, and checks
 * the DesiredSpread that each mover receives. WithSpreading builds the process and the processor,
 * binds their pool and profiler services before setting up or initializing them, and shuts both
 * down in reverse order even if the body throws.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class SpreadingTests
    {
        /// <summary>
        /// Movers lie on the XZ plane at a height of zero, and each carries position, velocity and
        /// spreading components.
        /// </summary>
        private static Entity<Sim> MakeMover(BareEntityProcess process, string label, int x, int z, bool active)
        {
            Entity<Sim> entity = process.EntitySystem.CreateEntity(label);
            entity.AddComponent(new PositionComponent { Position3 = new Vector3(x, 0, z) });
            entity.AddComponent(new VelocityComponent());
            entity.AddComponent(new SpreadingComponent { IsActive = active });
            return entity;
        }

        private static void WithSpreading(System.Action<BareEntityProcess, SpreadingProcessor> body)
        {
            var process = new BareEntityProcess();
            ((IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            var processor = new SpreadingProcessor();
            ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
            processor.OnInitialize(process);
            try
            {
                body(process, processor);
            }
            finally
            {
                // Shutdown runs in the reverse order of set-up, processor first and then process.
                processor.OnShutdown(process);
                process.TearDown();
            }
        }

        [Fact]
        public void AMoverIsPushedAwayFromActiveSpreadingNeighborsOnlyAndALoneMoverIsNotPushed()
        {
            WithSpreading((process, processor) =>
            {
                Entity<Sim> a = MakeMover(process, "a", 0, 0, true);
                // b lies three units along +x from a.
                MakeMover(process, "b", 3, 0, true);
                // Inside a's spacing circle but inactive: not pushed away from.
                MakeMover(process, "c", 0, 4, false);
                // The lone mover starts with a stale push of (1, 0, 0), so the test can see it
                // being reset.
                Entity<Sim> lone = MakeMover(process, "lone", 50, 0, true);
                lone.GetComponent<SpreadingComponent>().DesiredSpread = new Vector3(1, 0, 0);

                processor.Process(process, null);

                // Away from b, capped at magnitude 1; a stale push without neighbors is reset.
                var push = a.GetComponent<SpreadingComponent>().DesiredSpread;
                // With b directly along +x, the push points along -x and is capped at a length of
                // 1, so X must be within 0.001 of -1.
                Assert.True(Real.Abs(push.X + Real.One) < (Real)0.001);
                // A Z of zero shows that the inactive c, four units along +z, added nothing.
                Assert.Equal(Real.Zero, push.Z);
                Assert.Equal(Vector3.Zero, lone.GetComponent<SpreadingComponent>().DesiredSpread);
            });
        }

        [Fact]
        public void AMoverIsPushedMostlyAwayFromTheCloserOfTwoNeighbors()
        {
            WithSpreading((process, processor) =>
            {
                Entity<Sim> a = MakeMover(process, "a", 0, 0, true);
                // near lies one unit along +x and far lies nine units along +z, so the push must
                // be mostly along -x.
                MakeMover(process, "near", 1, 0, true);
                MakeMover(process, "far", 0, 9, true);

                processor.Process(process, null);

                var push = a.GetComponent<SpreadingComponent>().DesiredSpread;
                Assert.True(push.X < Real.Zero);
                Assert.True(Real.Abs(push.X) > Real.Abs(push.Z));
            });
        }
    }
}
