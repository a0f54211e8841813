/*
 * Checks that a player quit command posts a CommanderQuitEvent naming the commander it was made
 * for, and that a broadcast map ping posts a MapPingRequestEvent carrying its type, its position
 * and the commander that issued it. Both commands are scheduled through SimController in a live
 * session, and handlers fill concurrent queues that the test thread polls through WaitUntil. A
 * third test needs no session: it round-trips both commands through SessionSteps.WriteAndRead.
 */
using System.Collections.Concurrent;
using System.IO;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The quit and map-ping commands, scheduled through SimController in a session of the example host.
    [Collection(ExampleHostCollection.Name)]
    public class QuitPingCommandTests
    {
        /// <summary>
        /// This is the upper bound for every wait in the class. WaitUntil's result is asserted, so
        /// an event that never arrives fails the test instead of hanging it.
        /// </summary>
        private static readonly System.TimeSpan kTimeout = System.TimeSpan.FromSeconds(10);

#pragma warning disable 0618
        private static void Issue(ExampleHost host, SimCommandBase command)
        {
            // Binding the local commander before scheduling is what makes that commander appear as
            // the ping's ForCommander in the second test.
            command.Initialize(host.Controller.LocalSimCommander);
            // ScheduleCommand reports whether the command was accepted, so a refusal fails here,
            // before any wait starts.
            Assert.True(host.Controller.ScheduleCommand(command));
        }

        [Fact]
        public void PlayerQuitPostsTheQuitOfTheIssuingCommander() => SessionSteps.InSession(host =>
        {
            var quits = new ConcurrentQueue<Entity<Sim>>();
            // Only the quitting commander is kept, because the test compares nothing else.
            host.Controller.SimEventSystem.AddHandler<CommanderQuitEvent<Sim>>(e => quits.Enqueue(e.QuittingCommander));

            // The factory builds the command already bound to the given commander, so it is
            // scheduled directly instead of through Issue.
            Assert.True(host.Controller.ScheduleCommand(SimCommandFactory.CreatePlayerQuitCommand(host.Controller.LocalSimCommander)));

            Assert.True(host.WaitUntil(() => quits.Count == 1, kTimeout));
            // Waiting for a count of exactly one, then reading the single entry, also catches a
            // second quit event posted within the wait.
            Assert.Equal(host.Controller.LocalSimCommander, quits.ToArray()[0]);
        });

        [Fact]
        public void BroadcastMapPingPostsThePingOfItsTypeAtItsPositionForTheOwner() => SessionSteps.InSession(host =>
        {
            var pings = new ConcurrentQueue<(Entity<Sim> Commander, MapPingType Type, Vector3 At)>();
            host.Controller.SimEventSystem.AddHandler<MapPingRequestEvent>(e => pings.Enqueue((e.ForCommander, e.Type, e.AtPosition)));

            var ping = new BroadcastMapPingCommand();
            // A nonzero x and a negative z mean that a swapped, dropped or sign-flipped axis would
            // fail the comparison.
            var at = new Vector3(12, 0, -7);
            ping.Setup(MapPingType.AssistMePing, at);
            Issue(host, ping);

            Assert.True(host.WaitUntil(() => pings.Count == 1, kTimeout));
            // Tuple equality checks the owner, the ping type and the position in one assertion.
            Assert.Equal((host.Controller.LocalSimCommander, MapPingType.AssistMePing, at), pings.ToArray()[0]);
        });

        [Fact]
        public void QuitReasonAndPingSurviveAWriteAndRead()
        {
            var quit = new PlayerQuitCommand();
            quit.Setup(PlayerQuitCommand.QuitReason.Disconnected);
            // Disconnected is the reason written, and the same reason must be read back.
            Assert.Equal(PlayerQuitCommand.QuitReason.Disconnected, SessionSteps.WriteAndRead(quit).Reason);

            var ping = new BroadcastMapPingCommand();
            var at = new Vector3(3, 1, 5);
            ping.Setup(MapPingType.UnderAttack, at);
            BroadcastMapPingCommand read = SessionSteps.WriteAndRead(ping);
            Assert.Equal((MapPingType.UnderAttack, at), (read.Type, read.AtPosition));
        }
#pragma warning restore 0618
    }
}
