/*
 * Runs the attachment processor within one session step on the simulation's thread. A tank carries
 * a turret at an offset, and the turret carries a gunner. Posting a position change for the tank
 * must place the turret at the tank's position plus its offset. Because the turret has a velocity,
 * the move must also pass on to the gunner. Positions are copied out inside the step and asserted
 * afterwards on the test thread.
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
    // The attachment processor, driven in a running session of the example host on the
    // simulation's thread.
    [Collection(ExampleHostCollection.Name)]
    public class AttachmentsTests
    {
        /// <summary>
        /// Creates the entity and sets its new position component to the given point.
        /// </summary>
        private static Entity<Sim> MakeAt(Sim.Simulation sim, string label, Vector3 position)
        {
            Entity<Sim> entity = sim.MakeEntity(label);
            entity.AddComponent(new PositionComponent()).Position3 = position;
            return entity;
        }

        /// <summary>
        /// Links both ways: the attachment records its carrier and offset, and the carrier's
        /// collection, added if absent, lists the attachment.
        /// </summary>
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
            // Captured by the step lambda so the asserts can run after the session step has
            // returned.
            Vector3 turret = Vector3.Zero, gunner = Vector3.Zero;
            SessionSteps.RunInSession(firstFrame: 0, step: sim =>
            {
                var processor = new AttachmentProcessor();
                // Initialized inside the step against this simulation and shut down in finally,
                // even if an assert throws.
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

                    // The event carries the tank's position; the turret and gunner positions are
                    // read straight after Post.
                    sim.Post(PositionChangedEvent.GetEvent(tank, new Vector3(10, 0, 20)));

                    turret = turretEntity.GetComponent<PositionComponent>().Position3;
                    gunner = gunnerEntity.GetComponent<PositionComponent>().Position3;
                }
                finally
                {
                    processor.OnShutdown(sim);
                }
            });

            // Tank (10,0,20) plus offset (1,2,3) gives (11,2,23).
            Assert.Equal(new Vector3(11, 2, 23), turret);
            // Turret (11,2,23) plus offset (0,1,0) gives (11,3,23).
            Assert.Equal(new Vector3(11, 3, 23), gunner);
        }
    }
}
