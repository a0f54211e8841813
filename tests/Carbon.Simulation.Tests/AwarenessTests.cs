/*
 * Checks that the awareness processor, run over a bare entity process, fills a watcher's awareness
 * list with nearby units of its own commander and leaves out units that are too far away or belong
 * to another commander. The pool config provider must be bound before SetUp, and the processor
 * must be bound to game attributes and a profiler before OnInitialize, so all of that happens
 * before any entity is made. The finally block shuts the processor down and tears the process down
 * in the reverse order, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The awareness processor over a bare entity process.
    public class AwarenessTests
    {
        [Fact]
        public void AnEntityBecomesAwareOfNearbyEntitiesOfItsOwnCommanderOnly()
        {
            var process = new BareEntityProcess();
            ((IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            var processor = new AwarenessProcessor();
            try
            {
                // Radius 10 + 2 buffer = 12.
                var movement = new GlobalMovementAttributes { AvoidanceAwarenessRadius = 10 };
                ((IUse<GameAttributes>)processor).Bind(new GameAttributes { GlobalMovementAttributes = movement.CreateEntityReference() });
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                processor.OnInitialize(process);

                EntitySystem<Sim> entities = process.EntitySystem;
                Entity<Sim> red = entities.CreateEntity("red");
                Entity<Sim> blue = entities.CreateEntity("blue");
                // Only the watcher carries an AwarenessComponent, so only its list is filled; the
                // other units are candidates.
                Entity<Sim> watcher = Unit(entities, red, 0, 0);
                watcher.AddComponent(new AwarenessComponent());
                Entity<Sim> friendNear = Unit(entities, red, 11, 0);
                // At distance 13 this red unit lies beyond the reach of 12, so it must stay out
                // even though it shares the watcher's commander.
                Unit(entities, red, 13, 0);
                // This blue unit is 5 away, well inside the reach, so only its commander keeps it
                // out.
                Unit(entities, blue, 0, 5);
                // (-5, -5) is about 7.07 from the origin (the square root of 50), inside the reach
                // of 12 in negative coordinates.
                Entity<Sim> friendAcrossCell = Unit(entities, red, -5, -5);

                processor.Process(process, null);
                var awarenesses = watcher.GetComponent<AwarenessComponent>().Awarenesses;
                Assert.Equal(2, awarenesses.Count);
                Assert.Contains(friendNear, awarenesses);
                Assert.Contains(friendAcrossCell, awarenesses);

                // The list is rebuilt each frame, not appended to.
                processor.Process(process, null);
                // This is the same list reference taken before the second pass, so a count of 4
                // here would show entries added on top of the first frame's.
                Assert.Equal(2, awarenesses.Count);
            }
            finally
            {
                processor.OnShutdown(process);
                process.TearDown();
            }
        }

        /// <summary>
        /// The y argument goes into Z and the height stays 0, so the units are placed on the X-Z
        /// plane; each unit is owned by the given commander entity.
        /// </summary>
        private static Entity<Sim> Unit(EntitySystem<Sim> entities, Entity<Sim> commander, int x, int y)
        {
            Entity<Sim> unit = entities.CreateEntity("unit");
            unit.AddComponent(new PositionComponent { Position3 = new Vector3(x, 0, y) });
            unit.AddComponent(new CommanderOwnership<Sim> { CommanderEntity = commander });
            return unit;
        }
    }
}
