using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The repulsion processor over a bare entity process: hits push the repulsor.
    public class RepulsionTests
    {
        [Fact]
        public void AHitPushesTheRepulsorAwayFromItsSourceAndPushesThatCancelOutKeepTheLastDirection()
        {
            var process = BareEntityProcess.Started();
            var processor = new RepulsorProcessor();
            processor.OnInitialize(process);
            try
            {
                Entity<Sim> east = process.MakeAt("east", 10, 0);
                Entity<Sim> west = process.MakeAt("west", -10, 0);
                Entity<Sim> target = process.MakeAt("target", 0, 0);
                var repulsor = target.AddComponent(new RepulsorComponent());

                // Away from the attacker on the ground plane.
                process.Post(AbilityHitEvent.GetEvent(new HitEvent.EventPayload(east, target, HitEvent.HitType.Damage, Vector3.Zero)));
                Assert.Equal(new Vector2(-1, 0), repulsor.Direction);

                // A second attacker opposite: the pushes sum to zero and the direction stays.
                process.Post(AbilityHitEvent.GetEvent(new HitEvent.EventPayload(west, target, HitEvent.HitType.Damage, Vector3.Zero)));
                Assert.Equal(2, repulsor.Sources.Count);
                Assert.Equal(new Vector2(-1, 0), repulsor.Direction);
            }
            finally
            {
                processor.OnShutdown(process);
                process.TearDown();
            }
        }
    }
}
