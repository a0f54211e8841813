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
    // The attachment and collision-resolution processors, driven in a running session of the
    // example host on the simulation's thread.
    [Collection(ExampleHostCollection.Name)]
    public class P3ProcessorTests
    {
        // Keeps what a processor writes to the consistency record, in order.
        private sealed class Recorder : IConsistencyRecord
        {
            public readonly List<string> Lines = new List<string>();

            public void BeginSection(Name sectionName) => Lines.Add("begin " + sectionName);
            public void EndSection(Name sectionName) => Lines.Add("end " + sectionName);
            public void AddElement(Name name, int value) => Lines.Add(name + "=" + value);
            public void NoOp(Name name) { }
        }

        private static Entity<Sim> MakeAt(Sim.Simulation sim, string label, Vector3 position)
        {
            Entity<Sim> entity = sim.MakeEntity(label);
            entity.AddComponent(new PositionComponent()).Position3 = position;
            return entity;
        }

        private static void Attach(Entity<Sim> attachment, Entity<Sim> carrier, Vector3 offset)
        {
            AttachmentComponent attachmentComponent = attachment.AddComponent(new AttachmentComponent());
            attachmentComponent.AttachedTo = carrier;
            attachmentComponent.Offset = offset;
            carrier.GetOrAdd<AttachmentCollectionComponent<Sim>>().Attachments.Add(attachment);
        }

        [Fact]
        public void AMovedCarrierTakesItsAttachmentsAlongAndAMovingAttachmentPassesTheMoveOn()
        {
            Vector3 turret = Vector3.Zero, gunner = Vector3.Zero;
            SessionSteps.RunInSession(firstFrame: 0, step: sim =>
            {
                var processor = new AttachmentProcessor();
                processor.OnInitialize(sim);
                try
                {
                    Entity<Sim> tank = MakeAt(sim, "tank", new Vector3(10, 0, 20));
                    Entity<Sim> turretEntity = MakeAt(sim, "turret", Vector3.Zero);
                    Entity<Sim> gunnerEntity = MakeAt(sim, "gunner", Vector3.Zero);
                    Attach(turretEntity, tank, new Vector3(1, 2, 3));
                    Attach(gunnerEntity, turretEntity, new Vector3(0, 1, 0));
                    // Only a moving attachment tells its own attachments that it moved.
                    turretEntity.AddComponent(new VelocityComponent()).Velocity3 = new Vector3(1, 0, 0);

                    sim.Post(PositionChangedEvent.GetEvent(tank, new Vector3(10, 0, 20)));

                    turret = turretEntity.GetComponent<PositionComponent>().Position3;
                    gunner = gunnerEntity.GetComponent<PositionComponent>().Position3;
                }
                finally
                {
                    processor.OnShutdown(sim);
                }
            });

            Assert.Equal(new Vector3(11, 2, 23), turret);
            Assert.Equal(new Vector3(11, 3, 23), gunner);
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
                b.AddComponent(new RTSCollisionMessageComponent()).Collisions.Add(new RTSCollisionData(a, new Vector2(Real.One, -Real.One), default));
                first = a.GetChecksum();
                second = b.GetChecksum();

                // The session binds the profiler to the processors it runs; this one is run by hand.
                var processor = new RTSCollisionResolutionProcessor();
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                processor.Process(sim, record);
            });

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
