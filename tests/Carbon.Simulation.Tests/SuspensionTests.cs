/*
 * Inside a running session, a probe command joins a SuspendedProcessor and posts two suspend and
 * two unsuspend requests for a new unit, then one suspend request for the local commander. After
 * each request, it records the request, whether the unit has a SuspendedFlag, and how many change
 * events have been seen. The test compares that record with the expected sequence after shutdown.
 * It shares the collection of StartProcessorsTests so that the sessions do not overlap.
 */
using System;
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    [Collection(nameof(StartProcessorsTests))]
    public class SuspensionTests
    {
        // On its frame the command joins a SuspendedProcessor to the running simulation and sends
        // it suspension requests, as ModifySuspendStateAction does, noting the flag and the
        // change events after each.
        private sealed class SuspensionProbeCommand : ProbeCommand
        {
            /// <summary>
            /// The test sets this before scheduling the probe, because Run posts a request for it.
            /// </summary>
            public Entity<Sim> Commander;
            /// <summary>
            /// Each entry has the form request:hasFlag:changeCount.
            /// </summary>
            public readonly List<string> Steps = new List<string>();

            protected override void Run(Sim.Simulation simulation)
            {
                var processor = new SuspendedProcessor();
                var changes = new List<SuspensionStateChange>();
                // The handler is kept in a variable so the same delegate can be removed in the
                // finally block.
                Carbon.Core.Events.EventHandler<EntitySuspensionStateChangedEvent<Sim>> onChanged = ev => changes.Add(ev.NewSuspensionState);
                processor.OnInitialize(simulation);
                simulation.AddHandler(onChanged);
                try
                {
                    Entity<Sim> unit = simulation.MakeEntity("unit");
                    foreach (SuspensionStateChange request in new[] { SuspensionStateChange.Suspend, SuspensionStateChange.Suspend, SuspensionStateChange.Unsuspend, SuspensionStateChange.Unsuspend })
                    {
                        simulation.Post(ModifyEntitySuspensionStateEvent.GetEvent(unit, request));
                        Steps.Add($"{request}:{unit.Has<SuspendedFlag>()}:{changes.Count}");
                    }
                    simulation.Post(ModifyEntitySuspensionStateEvent.GetEvent(Commander, SuspensionStateChange.Suspend));
                    Steps.Add($"commander:{Commander.Has<SuspendedFlag>()}:{changes.Count}");
                }
                finally
                {
                    // Removal and shutdown run even if a request throws, so the joined processor
                    // does not outlive the probe.
                    simulation.RemoveHandler(onChanged);
                    processor.OnShutdown(simulation);
                }
            }
        }

        // A request adds or removes the flag and reports only real changes; a commander is left alone.
        [Fact]
        public void SuspensionRequestsToggleTheFlagOnceAndLeaveTheCommanderAlone()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            var probe = new SuspensionProbeCommand();
            host.Start();
            try
            {
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= 2, TimeSpan.FromSeconds(10)));
                // LocalSimCommander is read only after frame 2, once the session is running.
                probe.Commander = host.Controller.LocalSimCommander;
                Assert.True(host.Controller.ScheduleCommand(probe));
                Assert.True(host.WaitUntil(() => probe.Executed, TimeSpan.FromSeconds(10)));
                Assert.Null(probe.Failure);
            }
            finally
            {
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }

            // The first Suspend adds the flag and one change event, and the second changes
            // nothing. The first Unsuspend removes the flag and brings the count to 2, and the
            // second changes nothing. The commander request sets no flag and posts no event.
            Assert.Equal(new[] { "Suspend:True:1", "Suspend:True:1", "Unsuspend:False:2", "Unsuspend:False:2", "commander:False:2" }, probe.Steps);
        }
    }
}
