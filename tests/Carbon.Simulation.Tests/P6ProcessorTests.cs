using System;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Services;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    [Collection(nameof(StartProcessorsTests))]
    public class P6ProcessorTests
    {
        // Runs its step on the simulation's thread on the frame it is scheduled for.
        private sealed class StepCommand : SimCommandBase<StepCommand>
        {
            public Action<Sim.Simulation> Step;
            public volatile bool Executed;

            public override void Execute(SimulationBase sim)
            {
                Step((Sim.Simulation)sim);
                Executed = true;
            }

            public override bool ValidateSim(EntitySystem<Sim> againstEntities) => true;

            public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap) => true;

            protected override int OnGetChecksum() => 0;

            protected override void OnWrite(BinaryStreamWriter writer)
            {
            }

            protected override void OnRead(BinaryStreamReader reader)
            {
            }
        }

        private static void Run(ExampleHost host, Action<Sim.Simulation> step)
        {
            var command = new StepCommand { Step = step };
            Assert.True(host.Controller.ScheduleCommand(command));
            Assert.True(host.WaitUntil(() => command.Executed, TimeSpan.FromSeconds(10)));
            uint frame = host.Frames.LastProcessedSimFrame.Absolute;
            Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute > frame, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void EntityTrackerTracksACommandersEntitiesByBlueprintOnceAndIgnoresUnownedOnes()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            var service = new ReporterService();
            var processor = new EntityTrackerReporterProcessor();
            var blueprint = new EntityBlueprint { ID = new Suid(1000) };
            Entity<Sim> commander = default, owned = default, unowned = default;
            EntityTrackerReporter reporter = null;
            host.Start();
            try
            {
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, TimeSpan.FromSeconds(10)));
                Run(host, sim =>
                {
                    ((IUse<ReporterService>)processor).Bind(service);
                    processor.OnInitialize(sim);

                    commander = sim.MakeEntity("commander");
                    commander.AddComponent(Commander<Sim>.Reserve(null));
                    sim.Post(CommanderCreatedEvent<Sim>.GetEvent(commander, null));

                    owned = sim.MakeEntity("owned");
                    owned.AddComponent(CommanderOwnership<Sim>.Reserve(commander));
                    owned.AddComponent(EntityInitializationComponent<Sim>.Reserve(blueprint));
                    unowned = sim.MakeEntity("unowned");
                    unowned.AddComponent(EntityInitializationComponent<Sim>.Reserve(blueprint));

                    sim.Post(EntityLifetimeStageEvent<Sim>.GetEvent(owned, EntityLifetimeStage.None, EntityLifetimeStage.Instantiation));
                    sim.Post(EntityLifetimeStageEvent<Sim>.GetEvent(unowned, EntityLifetimeStage.None, EntityLifetimeStage.Completed));
                });
                Run(host, sim =>
                {
                    // A later stage of an entity already tracked does not track it again.
                    sim.Post(EntityLifetimeStageEvent<Sim>.GetEvent(owned, EntityLifetimeStage.Instantiation, EntityLifetimeStage.Completed));
                });
                Run(host, sim =>
                {
                    reporter = service.GetReporter<EntityTrackerReporter, EntityTrackerAttributes>();
                    processor.OnShutdown(sim);
                });
            }
            finally
            {
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }

            Assert.Single(reporter.EntityInfoCollection);
            var tracked = reporter.EntityInfoCollection[commander].BlueprintTracker[blueprint.ID];
            Assert.Equal(owned, Assert.Single(tracked));
            Assert.False(service.HasReporter(EntityTrackerReporter.ID));
        }
    }
}
