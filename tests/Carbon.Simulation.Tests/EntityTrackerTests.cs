/*
 * Checks how the entity tracker reporter files a commander's entities by blueprint. The first test
 * runs an EntityTrackerReporterProcessor by hand in its own ExampleHost, with its own
 * ReporterService. It posts commander-creation and lifetime-stage events, and reads the reporter
 * once the host has been ended. The second test uses the shared session's tracker, reached through
 * the simulation's private service context, and checks that a killed scout leaves it. Every step
 * runs on the simulation and waits until its frame has been processed.
 */
using System;
using System.Reflection;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    /// <summary>
    /// Being in StartProcessorsTests' collection means xUnit runs these tests one after another
    /// with that class's tests, not in parallel with them.
    /// </summary>
    [Collection(nameof(StartProcessorsTests))]
    public class EntityTrackerTests
    {
        // Each step waits until its frame is fully processed.
        private static void Run(ExampleHost host, Action<Sim.Simulation> step) => SessionSteps.Run(host, step, untilNextFrame: true);

        [Fact]
        public void EntityTrackerTracksACommandersEntitiesByBlueprintOnceAndIgnoresUnownedOnes()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            var service = new ReporterService();
            var processor = new EntityTrackerReporterProcessor();
            // A bare blueprint, ID 1000 with no elements, that both made entities share.
            var blueprint = new EntityBlueprint { ID = new Suid(1000), ElementsArray = new Reference<EntityBlueprintElement>[0] };
            // Loaded as the database loads a blueprint: the lifetime stage handlers look up its elements.
            ((IPostProcessed)blueprint).OnLoad(null);
            Entity<Sim> commander = default, owned = default, unowned = default;
            EntityTrackerReporter reporter = null;
            host.Start();
            try
            {
                // This fails the test if the host hasn't processed frame 2 within 10 seconds,
                // rather than stepping a host that never started.
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, TimeSpan.FromSeconds(10)));
                Run(host, sim =>
                {
                    ((IUse<ReporterService>)processor).Bind(service);
                    processor.OnInitialize(sim);

                    commander = sim.MakeEntity("commander");
                    commander.AddComponent(Commander<Sim>.Reserve(null));
                    // The commander-creation event is posted so the reporter has an entry for this
                    // commander.
                    sim.Post(CommanderCreatedEvent<Sim>.GetEvent(commander, null));

                    owned = sim.MakeEntity("owned");
                    owned.AddComponent(CommanderOwnership<Sim>.Reserve(commander));
                    owned.AddComponent(EntityInitializationComponent<Sim>.Reserve(blueprint));
                    unowned = sim.MakeEntity("unowned");
                    // "unowned" has no CommanderOwnership component, so no commander entry can
                    // receive it.
                    unowned.AddComponent(EntityInitializationComponent<Sim>.Reserve(blueprint));

                    sim.Post(EntityLifetimeStageEvent<Sim>.GetEvent(owned, EntityLifetimeStage.None, EntityLifetimeStage.Instantiation));
                    // The two entities enter at different first stages, Instantiation and
                    // Completed.
                    sim.Post(EntityLifetimeStageEvent<Sim>.GetEvent(unowned, EntityLifetimeStage.None, EntityLifetimeStage.Completed));
                });
                Run(host, sim =>
                {
                    // A later stage of an entity already tracked does not track it again.
                    sim.Post(EntityLifetimeStageEvent<Sim>.GetEvent(owned, EntityLifetimeStage.Instantiation, EntityLifetimeStage.Completed));
                });
                Run(host, sim =>
                {
                    // The reporter is taken before OnShutdown, because afterwards the service no
                    // longer holds it (see the last assertion).
                    reporter = service.GetReporter<EntityTrackerReporter, EntityTrackerAttributes>();
                    processor.OnShutdown(sim);
                });
            }
            finally
            {
                // The end command, the wait and Stop run even when a step throws, so the host's
                // threads are always shut down.
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }

            // One commander entry only: the unowned entity added none.
            Assert.Single(reporter.EntityInfoCollection);
            var tracked = reporter.EntityInfoCollection[commander].BlueprintTracker[blueprint.ID];
            // The owned entity appears once, although two stage events were posted for it.
            Assert.Equal(owned, Assert.Single(tracked));
            Assert.False(service.HasReporter(EntityTrackerReporter.ID));
        }

        // A tracked scout that is killed leaves its commander's collection by blueprint (the
        // session's tracker, told the scout's first stage as above).
        [Fact]
        public void EntityTrackerLetsGoOfATrackedEntityThatIsKilled() => SessionSteps.InSession(SessionSteps.StartSession(), host =>
        {
            Entity<Sim> scout = default;
            Collection<Entity<Sim>> tracked = null;
            Run(host, sim =>
            {
                scout = SessionSteps.Make(sim, host.Controller.LocalSimCommander, "Scout", new Vector2(12, 8));
                sim.Post(EntityLifetimeStageEvent<Sim>.GetEvent(scout, EntityLifetimeStage.None, EntityLifetimeStage.Completed));
                // The session's ReporterService is reached by reflection through the simulation's
                // private mContext field.
                var context = (ServiceContext)typeof(Sim.Simulation).GetField("mContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sim);
                tracked = context.Get<ReporterService>().GetReporter<EntityTrackerReporter, EntityTrackerAttributes>()
                    .EntityInfoCollection[host.Controller.LocalSimCommander].BlueprintTracker[scout.GetComponent<EntityInitializationComponent<Sim>>().Blueprint.ID];
            });
            // The collection is read on the simulation through SessionSteps.Read, and must hold
            // only the scout.
            Assert.Equal(scout, SessionSteps.Read(host, () => Assert.Single(tracked)));

            SessionSteps.Kill(host, scout);
            // This gives the kill up to 10 frames to empty the collection.
            Assert.True(SessionSteps.StepUntil(host, () => tracked.Count == 0, 10));
        });
    }
}
