/*
 * Runs the collision-resolution processor by hand in a running session and checks, line by line,
 * what it writes to a recording consistency record. Entity a has an empty collision component; b
 * holds one collision that names a, with an offset of (1, -1). The expected record is a single
 * Collisions section. It names a first, then b, then the offset components as hash codes, and
 * writes nothing for a's empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The collision-resolution processor, driven in a running session of the example host on
    // the simulation's thread.
    [Collection(ExampleHostCollection.Name)]
    public class CollisionRecordsTests
    {
        // Keeps what a processor writes to the consistency record, in order.
        private sealed class Recorder : IConsistencyRecord
        {
            /// <summary>
            /// The lines appear in call order; NoOp adds nothing, so only sections and elements
            /// show.
            /// </summary>
            public readonly List<string> Lines = new List<string>();

            public void BeginSection(Name sectionName) => Lines.Add("begin " + sectionName);
            public void EndSection(Name sectionName) => Lines.Add("end " + sectionName);
            public void AddElement(Name name, int value) => Lines.Add(name + "=" + value);
            public void NoOp(Name name) { }
        }

        [Fact]
        public void EachCollisionIsRecordedWithTheLowerEntityFirstAndEntitiesWithoutCollisionsWriteNothing()
        {
            var record = new Recorder();
            int first = 0, second = 0;
            SessionSteps.RunInSession(firstFrame: 0, step: sim =>
            {
                Entity<Sim> a = sim.MakeEntity("a");
                Entity<Sim> b = sim.MakeEntity("b");
                a.AddComponent(new RTSCollisionMessageComponent());
                // The collision is stored on b and names a as the other entity, with the offset X
                // = 1 and Y = -1.
                b.AddComponent(new RTSCollisionMessageComponent()).Collisions.Add(new RTSCollisionData(a, new Vector2(Real.One, -Real.One), default));
                // Checksums are taken before the processor runs, and the record is expected to
                // carry these values.
                first = a.GetChecksum();
                second = b.GetChecksum();

                // The session binds the profiler to the processors it runs; this one is run by hand.
                var processor = new RTSCollisionResolutionProcessor();
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                processor.Process(sim, record);
            });

            // A is a's checksum even though the collision lives on b, so the test relies on a,
            // which was made first, being the lower entity.
            Assert.Equal(new[]
            {
                "begin Collisions",
                "A=" + first,
                "B=" + second,
                "OffsetX=" + Real.One.GetHashCode(),
                "OffsetY=" + (-Real.One).GetHashCode(),
                "end Collisions",
            }, record.Lines);
        }
    }
}
