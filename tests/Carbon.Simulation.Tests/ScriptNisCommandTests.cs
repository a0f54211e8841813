/*
 * Checks that an ExecuteScriptCommand posts its script with the command's type name as the source,
 * and that once bound to a player commander it fails ValidateSim. It also checks that a
 * RequestCompleteNISPlaybackCommand posts a completion event with its owner and skip flag, and
 * that an unbound one fails validation. The completion event type is internal, so the test looks
 * it up by name and attaches a typed handler through reflection. A third test round-trips both
 * commands through SessionSteps.WriteAndRead.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO.Streams;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The script and cutscene commands, scheduled through SimController in a session of the example host.
    [Collection(ExampleHostCollection.Name)]
    public class ScriptNisCommandTests
    {
        /// <summary>
        /// Recorder is closed over an event type known only at run time, so that its Handle method
        /// can be bound as an EventHandler of that type and forward each event to the untyped
        /// callback.
        /// </summary>
        private sealed class Recorder<T> where T : EventBase
        {
            private readonly Action<EventBase> mRecord;

            public Recorder(Action<EventBase> record) => mRecord = record;

            public void Handle(T evt) => mRecord(evt);
        }

        // RequestCompleteNISPlaybackEvent is internal to the simulation: its handler is added by reflection.
        private static void AddHandler(IEventReceiver events, Type eventType, Action<EventBase> record)
        {
            // The constructor receives the callback, which Handle later invokes.
            var recorder = Activator.CreateInstance(typeof(Recorder<>).MakeGenericType(eventType), record);
            // Handle is bound as an instance delegate of EventHandler<eventType>; CreateDelegate
            // throws if the signatures do not match.
            var handler = Delegate.CreateDelegate(typeof(Carbon.Core.Events.EventHandler<>).MakeGenericType(eventType), recorder, "Handle");
            // The generic AddHandler is closed over the run-time type and invoked on the receiver,
            // standing in for a typed call that the test cannot write.
            typeof(IEventReceiver).GetMethod("AddHandler").MakeGenericMethod(eventType).Invoke(events, new object[] { handler });
        }

        [Fact]
        public void ExecuteScriptPostsItsScriptForTheScriptHostAndRefusesAPlayerOwner() => SessionSteps.InSession(host =>
        {
            var scripts = new ConcurrentQueue<(string Script, string Source)>();
            host.Controller.SimEventSystem.AddHandler<ExecuteScriptEvent>(e => scripts.Enqueue((e.ScriptToRun, e.SourceFile)));

            var script = new ExecuteScriptCommand();
            script.Setup("x = 1");
            Assert.True(host.Controller.ScheduleCommand(script));
            Assert.True(host.WaitUntil(() => scripts.Count == 1, TimeSpan.FromSeconds(10)));
            // A command scheduled without an owner reports its own type name as the script's
            // source file.
            Assert.Equal(("x = 1", nameof(ExecuteScriptCommand)), scripts.ToArray()[0]);

            var fromPlayer = new ExecuteScriptCommand();
            fromPlayer.Setup("x = 2");
            // Binding the local player commander is what makes the command fail validation.
            fromPlayer.Initialize(host.Controller.LocalSimCommander);
            Assert.False(fromPlayer.ValidateSim(host.Controller.EntitySystem));
        });

        [Fact]
        public void RequestCompleteNISPlaybackPostsTheOwnersCompletionAndSkip() => SessionSteps.InSession(host =>
        {
            var requests = new ConcurrentQueue<(Entity<Sim> Commander, bool Skipped)>();
            // GetType returns null if no type has this name, and every later reflection call would
            // then throw.
            var eventType = typeof(RequestCompleteNISPlaybackCommand).Assembly.GetType("Carbon.Simulation.RequestCompleteNISPlaybackEvent");
            AddHandler(host.Controller.SimEventSystem, eventType, e => requests.Enqueue(
                ((Entity<Sim>)eventType.GetProperty("Commander").GetValue(e), (bool)eventType.GetProperty("NISSkipped").GetValue(e))));

            var complete = new RequestCompleteNISPlaybackCommand();
            complete.Setup(true);
            complete.Initialize(host.Controller.LocalSimCommander);
            // The owner set by Initialize is the Commander that the event must carry.
            Assert.True(host.Controller.ScheduleCommand(complete));

            Assert.True(host.WaitUntil(() => requests.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal((host.Controller.LocalSimCommander, true), requests.ToArray()[0]);
            // A fresh command, never set up and never bound to a commander, fails validation.
            Assert.False(new RequestCompleteNISPlaybackCommand().ValidateSim(host.Controller.EntitySystem));
        });

        [Fact]
        public void ScriptAndSkipFlagSurviveTheCommandStream()
        {
            // No session is needed for this test: only serialization is exercised.
            var script = new ExecuteScriptCommand();
            script.Setup("return 42");
            Assert.Equal("return 42", SessionSteps.WriteAndRead(script).ScriptToRun);

            var complete = new RequestCompleteNISPlaybackCommand();
            complete.Setup(true);
            Assert.True(SessionSteps.WriteAndRead(complete).NISSkipped);
        }
    }
}
