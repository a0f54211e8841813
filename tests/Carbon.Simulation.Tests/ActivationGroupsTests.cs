/*
 * Drives the activation group processor and the despawn processor by hand over a started bare
 * entity process. Three members at known positions give a hull. Destroying one member shrinks both
 * the member list and the hull on the next Process. Destroying a second member leaves a lone
 * survivor, which loses its ownership component, and the group entity is removed once the despawn
 * processor runs. Both processors share one profiler and are shut down before the process is torn
 * down.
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
    // The activation group processor over a bare entity process: members, hull and dissolving.
    public class ActivationGroupsTests
    {
        [Fact]
        public void DeadMembersLeaveTheGroupItsHullShrinksAndAGroupOfOneDissolves()
        {
            var process = BareEntityProcess.Started();
            var processor = new ActivationGroupProcessor();
            var despawn = new DespawnProcessor();
            var profiler = new ScopeBasedProfiler<SimProfilerCategory>();
            ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(profiler);
            ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)despawn).Bind(profiler);
            // Both processors are initialized before any entities exist, and the finally block
            // shuts them down in reverse order.
            processor.OnInitialize(process);
            despawn.OnInitialize(process);
            try
            {
                Entity<Sim> group = process.EntitySystem.CreateEntity("group");
                var groupComponent = group.AddComponent(new ActivationGroupComponent());
                // Members sit at (0,0), (4,0) and (0,6), so the hull's bounding box reaches (4,6).
                Entity<Sim> a = process.MakeAt("a", 0, 0);
                Entity<Sim> b = process.MakeAt("b", 4, 0);
                Entity<Sim> c = process.MakeAt("c", 0, 6);
                foreach (Entity<Sim> member in new[] { a, b, c })
                {
                    groupComponent.Entities.Add(member);
                    // Each member points back at the group through its ownership component,
                    // matching the group's entity list.
                    member.AddComponent(new ActivationGroupOwnershipComponent { GroupEntity = group });
                }

                processor.Process(process, null);
                Assert.Equal(new Vector2(4, 6), groupComponent.ConvexHull.GetAxisAlignedBoundingBox().Max);

                // A member that died is pruned and the hull no longer reaches it.
                process.EntitySystem.DestroyEntity(c);
                // The destroyed member is only noticed on the next Process pass.
                processor.Process(process, null);
                Assert.Equal(2, groupComponent.Entities.Count);
                // With c gone the hull spans only (0,0) and (4,0), so the box maximum drops to
                // (4,0).
                Assert.Equal(new Vector2(4, 0), groupComponent.ConvexHull.GetAxisAlignedBoundingBox().Max);
                Assert.True(group.IsAlive);

                // One survivor is no group: it leaves, and the group goes with the frame's despawns.
                process.EntitySystem.DestroyEntity(b);
                processor.Process(process, null);
                // The group stays alive until the despawn processor runs; only then does IsAlive
                // turn false.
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
