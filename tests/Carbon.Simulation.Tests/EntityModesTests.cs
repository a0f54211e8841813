/*
 * Checks how EntityModeProcessor answers ModifyEntityModeRequestEvent posts for an entity whose
 * mode list names SetUp but not TearingDown. ModeProbe runs on the simulation thread. It builds
 * the entity and its EntityModeComponent, then binds and initializes its own processor. It hooks
 * the entered, exited and enqueue-action events, records each one as a string, and captures the
 * mode after each request. The fact reads these fields only after the session has ended, and
 * compares them with the expected sequence.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO.Streams;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // EntityModeProcessor, constructed and driven on the simulation thread of a running session
    // with the mode requests it handles.
    [Collection(ExampleHostCollection.Name)]
    public class EntityModesTests
    {
        // An entity whose modes list SetUp (with an action on enter) but not TearingDown is asked
        // into SetUp twice, then into TearingDown.
        private sealed class ModeProbe : ProbeCommand
        {
            /// <summary>
            /// Frame controller of the running host; the processor needs it bound before
            /// OnInitialize.
            /// </summary>
            public IFrameController Frames;
            /// <summary>
            /// Provider whose action must be enqueued when SetUp is entered; the enqueue handler
            /// compares against its Action.
            /// </summary>
            public ActionProviderBase OnEnterSetUp;
            /// <summary>
            /// Event log in the order raised; written on the simulation thread and read by the fact
            /// after the session ends.
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            public EntityMode ModeAfterSetUp;
            public EntityMode ModeAfterTearingDown;

            protected override void Run(Sim.Simulation sim)
            {
                var attributes = new EntityModeAttributes();
                // Only SetUp is listed, so TearingDown is a mode the entity can be sent to without
                // having enter data for it.
                attributes.EntityModeCollection.Add(new ModeAttributes { ModeID = EntityMode.SetUp, ActionOnEnter = Reference.CreateEntityReference(OnEnterSetUp) });
                Entity<Sim> entity = sim.MakeEntity("q2-mode");
                EntityModeInitializer.Initializer(entity, attributes, null);
                EntityModeComponent component = entity.GetComponent<EntityModeComponent>();

                // This processor is not one of the host's own, so its profiler and frame
                // controller are bound by hand before OnInitialize.
                var processor = new EntityModeProcessor();
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                ((IUse<IFrameController>)processor).Bind(Frames);
                // Reads the component's mode when the event fires, so "entered SetUp" shows that
                // the mode is already set when entered is raised.
                Carbon.Core.Events.EventHandler<OnEntityModeEnteredEvent> entered = ev => Seen.Add("entered " + component.EntityMode);
                // Also reads the mode at raise time; the expected "exited SetUp" shows exit is
                // raised before the mode changes to TearingDown.
                Carbon.Core.Events.EventHandler<OnEntityModeExitedEvent> exited = ev => Seen.Add("exited " + component.EntityMode);
                // Anything enqueued other than this provider's action for this entity logs "other
                // action", which breaks the expected sequence.
                Carbon.Core.Events.EventHandler<EnqueueActionEvent> enqueued = ev => Seen.Add(ev.Action == OnEnterSetUp.Action && ev.Principal == entity ? "action" : "other action");
                processor.OnInitialize(sim);
                sim.AddHandler(entered);
                sim.AddHandler(exited);
                sim.AddHandler(enqueued);
                try
                {
                    sim.Post(ModifyEntityModeRequestEvent.GetEvent(entity, EntityMode.SetUp));
                    processor.Process(sim, new NoRecord());
                    // A second request for the mode already held; the expected log has no second
                    // "action" or "entered" for it.
                    sim.Post(ModifyEntityModeRequestEvent.GetEvent(entity, EntityMode.SetUp));
                    ModeAfterSetUp = component.EntityMode;
                    // TearingDown is unlisted: the mode still changes, but only the exit event is
                    // expected.
                    sim.Post(ModifyEntityModeRequestEvent.GetEvent(entity, EntityMode.TearingDown));
                    ModeAfterTearingDown = component.EntityMode;
                }
                finally
                {
                    // Handlers and the processor are removed even if a step throws, so the shared
                    // session keeps no handlers that write into this probe.
                    sim.RemoveHandler(entered);
                    sim.RemoveHandler(exited);
                    sim.RemoveHandler(enqueued);
                    processor.OnShutdown(sim);
                }
            }
        }

        // Entering a listed mode runs its action and raises the enter event; asking for the current
        // mode does nothing; leaving for an unlisted mode raises only the exit event.
        [Fact]
        public void ModeRequestsRaiseEventsOnlyForListedModesAndRunTheEnterAction()
        {
            ExampleHost host = SessionSteps.StartSession();
            var probe = new ModeProbe { Frames = host.Frames, OnEnterSetUp = new WaitActionProvider() };
            try
            {
                SessionSteps.Run(host, probe);
            }
            finally
            {
                // The session is ended in finally so a failing probe does not leave the shared
                // host running.
                SessionSteps.EndSession(host);
            }

            Assert.Equal(EntityMode.SetUp, probe.ModeAfterSetUp);
            Assert.Equal(EntityMode.TearingDown, probe.ModeAfterTearingDown);
            // Order matters: the enter action is enqueued before the entered event.
            Assert.Equal(new[] { "action", "entered SetUp", "exited SetUp" }, probe.Seen);
        }
    }
}
