/*
 * Each test starts a session of the example host and registers sim-event handlers that record into
 * concurrent queues. It then issues player commands and waits with a timeout until the recorded
 * events appear. Issue initializes each command with the local commander before scheduling it, so
 * every command runs on that commander's behalf, and asserts that scheduling was accepted. Warning
 * 0618, about use of obsolete members, is disabled around all the tests.
 */
using System;
using System.Collections.Concurrent;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Network;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The player's commands, scheduled through SimController in a session of the example host.
    [Collection(ExampleHostCollection.Name)]
    public class PlayerCommandsTests
    {
#pragma warning disable 0618
        /// <summary>
        /// Returns the same command, so a caller can keep working with it after scheduling.
        /// </summary>
        private static T Issue<T>(ExampleHost host, T command) where T : SimCommandBase
        {
            command.Initialize(host.Controller.LocalSimCommander);
            Assert.True(host.Controller.ScheduleCommand(command));
            return command;
        }

        [Fact]
        public void EndGameDeclaresTheWinnerAndTheControllerPausesOnTheFlushedGameOver() => SessionSteps.InSession(host =>
        {
            var winners = new ConcurrentQueue<Entity<Sim>>();
            var surrenders = new ConcurrentQueue<Entity<Sim>>();
            var pauses = new ConcurrentQueue<bool>();
            host.Controller.SimEventSystem.AddHandler<GameOverEvent>(e => winners.Enqueue(e.VictoriousEntity));
            host.Controller.SimEventSystem.AddHandler<SurrenderGameOver>(e => surrenders.Enqueue(e.WinningEntity));
            host.Controller.OnSimulationPauseStateChanged += (paused, byPlayer) => pauses.Enqueue(paused);
            Entity<Sim> commander = host.Controller.LocalSimCommander;

            var surrender = new EndGameCommand();
            // With true, only a surrender is posted: the check below requires one
            // SurrenderGameOver and no GameOverEvent.
            surrender.Setup(commander, true);
            Issue(host, surrender);
            Assert.True(host.WaitUntil(() => surrenders.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Empty(winners);

            var gameOver = new EndGameCommand();
            // With false, the command posts GameOverEvent, and the winner is the commander passed
            // to Setup.
            gameOver.Setup(commander, false);
            Issue(host, gameOver);
            Assert.True(host.WaitUntil(() => winners.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal(commander, winners.ToArray()[0]);
            // The earlier surrender also names the issuing commander as its winning entity.
            Assert.Equal(commander, surrenders.ToArray()[0]);

            // The pause-state change is seen only after flushing, and exactly one change, to
            // paused, must be delivered.
            host.Controller.FlushEvents();
            Assert.Equal(new[] { true }, pauses.ToArray());
        });

        [Fact]
        public void KillEntityRequestsTheKillOfEachLivingEntityByItsOwner() => SessionSteps.InSession(host =>
        {
            var requests = new ConcurrentQueue<(Entity<Sim> Victim, Entity<Sim> Killer, Entity<Sim> Commander)>();
            host.Controller.SimEventSystem.AddHandler<TriggerEntityKillRequestEvent>(e => requests.Enqueue((e.EntityToKill, e.KillingEntity, e.KillingEntityCommander)));
            Entity<Sim> unit = Entity<Sim>.None;
            // Keeps the last entity that has an AggroComponent. If there is none, unit stays None.
            foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query().HasAll<AggroComponent>())
            {
                unit = entity;
            }

            var kill = new KillEntityCommand();
            var targets = new Collection<Entity<Sim>>();
            targets.Add(unit);
            // A None target is added next to the living unit; only one request results, so None
            // produces no kill request.
            targets.Add(Entity<Sim>.None);
            kill.Setup(targets);
            Issue(host, kill);

            Assert.True(host.WaitUntil(() => requests.Count >= 1, TimeSpan.FromSeconds(10)));
            Entity<Sim> commander = host.Controller.LocalSimCommander;
            // Both the killer and its commander are the local commander that issued the command.
            Assert.Equal(new[] { (unit, commander, commander) }, requests.ToArray());
        });

        [Fact]
        public void ChatAndSpacingCommandsPostTheirEventsForTheHost() => SessionSteps.InSession(host =>
        {
            var chats = new ConcurrentQueue<(NetworkPlayerID Sender, string Text)>();
            var spacings = new ConcurrentQueue<Entity<Sim>>();
            host.Controller.SimEventSystem.AddHandler<RecordChatCommandEvent>(e => chats.Enqueue((e.SendPlayerID, e.ChatText)));
            host.Controller.SimEventSystem.AddHandler<ToggleSpacingEvent>(e => spacings.Enqueue(e.Commander));

            var chat = new RecordChatCommand();
            // The sender id given to Setup, 7, is reported unchanged in the event, rather than the
            // local player's id.
            chat.Setup(new NetworkPlayerID(7), "gg", default(PlayerChatType));
            Issue(host, chat);
            Issue(host, new ToggleSpacingCommand());

            // Waits only for the spacing event. The chat, issued first, must already be recorded
            // by then.
            Assert.True(host.WaitUntil(() => spacings.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { (new NetworkPlayerID(7), "gg") }, chats.ToArray());
            Assert.Equal(host.Controller.LocalSimCommander, spacings.ToArray()[0]);
        });

        [Fact]
        public void InternalSlotSwapPostsTheSwapOfSlotZeroToTheHighlightedSlot() => SessionSteps.InSession(host =>
        {
            var swaps = new ConcurrentQueue<(int Old, int New)>();
            host.Controller.SimEventSystem.AddHandler<SwapSlotEvent>(e => swaps.Enqueue((e.OldSlot, e.NewSlot)));

            // With HightlightSlot 0, both the old and the new slot in the posted swap are 0.
            Issue(host, new InternalSlotSwap { HightlightSlot = 0 });

            Assert.True(host.WaitUntil(() => swaps.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal((0, 0), swaps.ToArray()[0]);
        });
#pragma warning restore 0618
    }
}
