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
    // The capturable processor, constructed and driven on the simulation thread of a running
    // session.
    [Collection(ExampleHostCollection.Name)]
    public class CapturePointsTests
    {
        [Fact]
        public void AnEnteringCommanderCapturesAnIdlePointAndTheTransitionIsBroadcastOnce()
        {
            var host = new ExampleHost(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
            host.Start();
            var groups = new List<string>();
            int ticksPerSecond = 0;
            int ticksToCapture = -1;
            CapturableComponent point = null;
            Entity<Sim> commander = null;
            try
            {
                var command = new StepCommand
                {
                    Step = sim =>
                    {
                        var processor = new CapturableProcessor();
                        ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                        ((IUse<IFrameController>)processor).Bind(host.Frames);
                        ticksPerSecond = (int)(long)host.Frames.TicksPerSecond;
                        Carbon.Core.Events.EventHandler<GroupCapturableStateTransitionEvent> grouped = ev =>
                        {
                            foreach (var transition in ev.CapturableStateTransitions)
                            {
                                groups.Add(transition.FromStateIndex + ">" + transition.ToStateIndex);
                            }
                        };
                        processor.OnInitialize(sim);
                        // Kept for the rest of the session: where the session runs the processor
                        // too, its own handler takes the enter event first and broadcasts the
                        // transition at the end of the frame.
                        sim.AddHandler(grouped);
                        try
                        {
                            Entity<Sim> volume = sim.MakeEntity("s8-volume");
                            Entity<Sim> pointEntity = sim.MakeEntity("s8-point");
                            commander = sim.MakeEntity("s8-commander");
                            point = CapturableComponent.Reserve(1, 1, 1, false, null, null, volume, "s8");
                            point.CurrentState = CaptureState.Idle;
                            pointEntity.AddComponent(point);

                            sim.Post(CapturableEntitiesModifiedEvent.GetEvent(commander, volume, pointEntity, "s8", ModificationOperation.Added));
                            for (int tick = 1; tick <= 10 * ticksPerSecond && ticksToCapture < 0; ++tick)
                            {
                                processor.Process(sim, new NoRecord());
                                if (point.CurrentState == CaptureState.Captured)
                                {
                                    ticksToCapture = tick;
                                }
                            }
                        }
                        finally
                        {
                            processor.OnShutdown(sim);
                        }
                    }
                };
                host.Controller.ScheduleCommand(command);
                Assert.True(command.Done.Wait(TimeSpan.FromSeconds(10)));
                Assert.Null(command.Failure);
            }
            finally
            {
                host.Controller.ScheduleCommand(new SimCommandEnd());
                host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, TimeSpan.FromSeconds(10));
                host.Stop();
            }

            // One second of capture time at the session's tick rate: the state is decided before each
            // tick's time is spent, so the point turns Captured on the tick after that second. The
            // enter event's transition is broadcast once, not again on every later tick.
            Assert.Equal(ticksPerSecond + 1, ticksToCapture);
            Assert.Equal(new[] { CaptureState.Idle + ">" + CaptureState.Capturing }, groups);
            Assert.Equal(commander, point.OriginalOwner);
        }

        // The owner enters two Idle points alone, so the session's processor has them decay, and
        // leaves the first again; a processor made after that ticks them for two seconds: with
        // nobody left the first decays on and comes to Idle, while the second, its decay ended
        // with the owner present, is reversing. When the owner leaves that one too, the reversal
        // stops as a capture does.
        [Fact]
        public void APointThatItsLastEntityLeavesWhileDecayingOrReversingComesToIdle() => SessionSteps.InSession(host =>
        {
            var states = new List<int>();
            SessionSteps.Run(host, sim =>
            {
                Entity<Sim> volume = sim.MakeEntity("s9-volume");
                Entity<Sim> owner = sim.MakeEntity("s9-owner");
                var entities = new List<Entity<Sim>>();
                var points = new List<CapturableComponent>();
                foreach (string name in new[] { "s9", "s11" })
                {
                    Entity<Sim> pointEntity = sim.MakeEntity(name + "-point");
                    CapturableComponent point = CapturableComponent.Reserve(1, 1, 1, false, null, null, volume, name);
                    point.CurrentState = CaptureState.Idle;
                    point.OriginalOwner = owner;
                    pointEntity.AddComponent(point);
                    sim.Post(CapturableEntitiesModifiedEvent.GetEvent(owner, volume, pointEntity, name, ModificationOperation.Added));
                    entities.Add(pointEntity);
                    points.Add(point);
                }
                states.Add(points[0].CurrentState);
                sim.Post(CapturableEntitiesModifiedEvent.GetEvent(owner, volume, entities[0], "s9", ModificationOperation.Removed));
                states.Add(points[0].CurrentState);

                var processor = ByHand.Profiled(new CapturableProcessor());
                ((IUse<IFrameController>)processor).Bind(host.Frames);
                processor.OnInitialize(sim);
                try
                {
                    for (int tick = 0; tick < 2 * (int)(long)host.Frames.TicksPerSecond; ++tick)
                    {
                        processor.Process(sim, new NoRecord());
                    }
                    states.Add(points[0].CurrentState);
                    states.Add(points[1].CurrentState);
                    sim.Post(CapturableEntitiesModifiedEvent.GetEvent(owner, volume, entities[1], "s11", ModificationOperation.Removed));
                    processor.Process(sim, new NoRecord());
                    states.Add(points[1].CurrentState);
                }
                finally
                {
                    processor.OnShutdown(sim);
                }
            }, untilNextFrame: true);

            Assert.Equal(new[] { CaptureState.Decaying, CaptureState.Decaying, CaptureState.Idle, CaptureState.Reversing, CaptureState.Idle }, states);
        });

        // The session's processor keeps the components of its points in a pool: a released one is
        // the one the next point reserves, reset and set up anew.
        [Fact]
        public void AReleasedPointComponentIsTheOneTheNextPointReserves() => SessionSteps.RunInSession(sim =>
        {
            Entity<Sim> volume = sim.MakeEntity("s10-volume");
            CapturableComponent first = CapturableComponent.Reserve(1, 1, 1, false, null, null, volume, "s10");
            first.InfluencingEntities.Add(volume);
            first.Release();

            CapturableComponent second = CapturableComponent.Reserve(2, 2, 2, false, null, null, volume, "s10");
            Assert.Same(first, second);
            Assert.Equal((Real)2, second.CaptureTime);
            Assert.Empty(second.InfluencingEntities);
        });
    }
}
