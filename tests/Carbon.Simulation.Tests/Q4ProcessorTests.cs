using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class Q4ProcessorTests
    {
        // An entity process with no initializers or processors; posted events go to its handlers at once.
        private sealed class BareEntityProcess : EntityProcess<Sim, SimCreationPayload>
        {
            public override void SetUp()
            {
                SetUp(16, 8, null, null);
            }
        }

        private static BareEntityProcess MakeProcess()
        {
            var process = new BareEntityProcess();
            ((IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            return process;
        }

        private static Entity<Sim> MakeAt(BareEntityProcess process, string label, int x, int z)
        {
            Entity<Sim> entity = process.EntitySystem.CreateEntity(label);
            entity.AddComponent(new PositionComponent { Position3 = new Vector3(x, 0, z) });
            return entity;
        }

        [Fact]
        public void AHitPushesTheRepulsorAwayFromItsSourceAndPushesThatCancelOutKeepTheLastDirection()
        {
            var process = MakeProcess();
            var processor = new RepulsorProcessor();
            processor.OnInitialize(process);
            try
            {
                Entity<Sim> east = MakeAt(process, "east", 10, 0);
                Entity<Sim> west = MakeAt(process, "west", -10, 0);
                Entity<Sim> target = MakeAt(process, "target", 0, 0);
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

        [Fact]
        public void DeadMembersLeaveTheGroupItsHullShrinksAndAGroupOfOneDissolves()
        {
            var process = MakeProcess();
            var processor = new ActivationGroupProcessor();
            var despawn = new DespawnProcessor();
            var profiler = new ScopeBasedProfiler<SimProfilerCategory>();
            ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(profiler);
            ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)despawn).Bind(profiler);
            processor.OnInitialize(process);
            despawn.OnInitialize(process);
            try
            {
                Entity<Sim> group = process.EntitySystem.CreateEntity("group");
                var groupComponent = group.AddComponent(new ActivationGroupComponent());
                Entity<Sim> a = MakeAt(process, "a", 0, 0);
                Entity<Sim> b = MakeAt(process, "b", 4, 0);
                Entity<Sim> c = MakeAt(process, "c", 0, 6);
                foreach (Entity<Sim> member in new[] { a, b, c })
                {
                    groupComponent.Entities.Add(member);
                    member.AddComponent(new ActivationGroupOwnershipComponent { GroupEntity = group });
                }

                processor.Process(process, null);
                Assert.Equal(new Vector2(4, 6), groupComponent.ConvexHull.GetAxisAlignedBoundingBox().Max);

                // A member that died is pruned and the hull no longer reaches it.
                process.EntitySystem.DestroyEntity(c);
                processor.Process(process, null);
                Assert.Equal(2, groupComponent.Entities.Count);
                Assert.Equal(new Vector2(4, 0), groupComponent.ConvexHull.GetAxisAlignedBoundingBox().Max);
                Assert.True(group.IsAlive);

                // One survivor is no group: it leaves, and the group goes with the frame's despawns.
                process.EntitySystem.DestroyEntity(b);
                processor.Process(process, null);
                despawn.Process(process, null);
                Assert.False(a.HasComponent<ActivationGroupOwnershipComponent>());
                Assert.False(group.IsAlive);
            }
            finally
            {
                despawn.OnShutdown(process);
                processor.OnShutdown(process);
                process.TearDown();
            }
        }
    }
}
