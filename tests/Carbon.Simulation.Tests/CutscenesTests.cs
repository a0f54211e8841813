using System;
using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // NISProcessor, constructed and driven with the requests and state changes it handles.
    public class CutscenesTests
    {
        private sealed class Events : IEventSystem
        {
            /// <summary>
            /// Handlers are keyed by the exact event type. Post looks up evt.GetType(), so posting
            /// a type that never had a handler throws KeyNotFoundException.
            /// </summary>
            private readonly Dictionary<Type, List<Delegate>> mHandlers = new Dictionary<Type, List<Delegate>>();

            public void AddHandler<T>(Carbon.Core.Events.EventHandler<T> handler) where T : EventBase
            {
                if (!mHandlers.TryGetValue(typeof(T), out var list))
                {
                    mHandlers[typeof(T)] = list = new List<Delegate>();
                }
                list.Add(handler);
            }

            public void RemoveHandler<T>(Carbon.Core.Events.EventHandler<T> handler) where T : EventBase => mHandlers[typeof(T)].Remove(handler);

            public void RemoveAllHandlers() => mHandlers.Clear();

            public void Post(EventBase evt)
            {
                // A copy of the list is iterated, so a handler that adds or removes handlers
                // during dispatch does not break the loop.
                foreach (Delegate handler in mHandlers[evt.GetType()].ToArray())
                {
                    // Handlers are stored as plain Delegate, so they are called through
                    // DynamicInvoke with the event as the single argument.
                    handler.DynamicInvoke(evt);
                }
            }
        }

        private sealed class Frames : IFrameController
        {
            /// <summary>
            /// Fixed values: the current frame 7 is one past the last processed frame 6, at 10
            /// ticks per second.
            /// </summary>
            public SimFrameNumber CurrentSimFrame => new SimFrameNumber(7);
            public SimFrameNumber LastProcessedSimFrame => new SimFrameNumber(6);
            public Real TicksPerSecond => 10;
        }

        private sealed class Loader : INISLoaderService
        {
            public readonly LevelNISDescriptor Intro = new LevelNISDescriptor { NISName = "Intro" };
            public int Started;
            public int Interrupted;

            /// <summary>
            /// Only "Intro" resolves; every other name yields null.
            /// </summary>
            public LevelNISDescriptor GetNIS(string nisName) => nisName == Intro.NISName ? Intro : null;
            public void StartNIS(LevelNISDescriptor nisDesc) => ++Started;
            public void InterruptNIS(LevelNISDescriptor nisDesc) => ++Interrupted;
            public void PreloadNIS(LevelNISDescriptor nisDescriptor) { }
            public void UnloadNIS(LevelNISDescriptor nisDescriptor) { }
            public void UnloadAllScenes() { }
            public bool IsSceneLoading(LevelNISDescriptor nisDesc) => false;
            public bool IsSceneReady(LevelNISDescriptor nisDesc) => true;
            public List<NISCustomTrigger> GetCustomTriggersForNIS(LevelNISDescriptor nisDesc) => new List<NISCustomTrigger>();
        }

        // RequestNISStateChangeEvent is internal to the simulation: it is made by reflection.
        private static EventBase Request(string request, List<Entity<Sim>> commanders)
        {
            // The event type is found by its full name in the assembly that declares NISProcessor.
            // The request value is parsed by name from its nested NISStateRequest enum, and the
            // static GetEvent is called with a null target for scene "Intro".
            Type type = typeof(NISProcessor).Assembly.GetType("Carbon.Simulation.RequestNISStateChangeEvent");
            Type requestType = type.GetNestedType("NISStateRequest");
            object value = Enum.Parse(requestType, request);
            return (EventBase)type.GetMethod("GetEvent").Invoke(null, new object[] { commanders, "Intro", value });
        }

        [Fact]
        public void AScenePlaysOncePerCommandersUntilItCompletesAndIsInterruptedOnlyWhilePlaying()
        {
            var events = new Events();
            var loader = new Loader();
            // Start is never called, so the asserts rely on the processor handling posts as soon
            // as these four services are bound.
            var processor = new NISProcessor();
            ((IUse<IEventSystem>)processor).Bind(events);
            ((IUse<PlayerSlotManager>)processor).Bind(new PlayerSlotManager());
            ((IUse<IFrameController>)processor).Bind(new Frames());
            ((IUse<INISLoaderService>)processor).Bind(loader);
            // A single commander group, reused for every request, so all posts refer to the same
            // scene instance.
            var commanders = new List<Entity<Sim>> { Entity<Sim>.None };

            events.Post(Request("Start", commanders));
            // A second Start while the scene is playing is ignored, so Started stays at 1.
            events.Post(Request("Start", commanders));
            Assert.Equal(1, loader.Started);

            // A Completed state change ends the play, so the next Start plays it again (count 2).
            events.Post(NISStateChangedEvent.GetEvent(commanders, "Intro", NISStateChangedEvent.NISState.Completed));
            events.Post(Request("Start", commanders));
            Assert.Equal(2, loader.Started);

            // The first Interrupt reaches the playing scene. The second finds it no longer playing
            // and is ignored, so Interrupted stays at 1.
            events.Post(Request("Interrupt", commanders));
            events.Post(Request("Interrupt", commanders));
            Assert.Equal(1, loader.Interrupted);
        }
    }
}
