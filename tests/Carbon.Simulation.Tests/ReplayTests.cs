using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Network;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Replays: a session of the example host on two slots (its start loadout holds a Barracks too)
    // records its commands to a replay file, and a second host plays the file back through the controller's
    // playback, which checks each frame's recorded checksum.
    [Collection(ExampleHostCollection.Name)]
    public class ReplayTests
    {
        // What a session did: each frame's checksum, the commands that ran by the frame they ran
        // on, and where each entity (by id) stood last; its start scout and the scout it trained.
        private sealed class Session
        {
            public ExampleHost Host;
            public readonly ConcurrentDictionary<uint, int> Checksums = new ConcurrentDictionary<uint, int>();
            public readonly ConcurrentQueue<(uint Frame, string Command)> Commands = new ConcurrentQueue<(uint, string)>();
            public volatile int LastFrame;
            public readonly ConcurrentDictionary<int, Vector2> At = new ConcurrentDictionary<int, Vector2>();
            public Entity<Sim> Scout;
            public Entity<Sim> Trained;
        }

        // The shipped data with a second slot, whose start has no loadout, and a Barracks in the
        // start loadout, 10 from the spawn on each axis, as the change leaves it.
        private static string WriteData(Action<System.Text.Json.Nodes.JsonArray> change = null) => SessionSteps.WriteData(data =>
        {
            SessionSteps.AddSecondSlot(data, "Rival", "Human", 40, 40, 30);
            data[2]["StartLocations"][1].AsObject().Remove("Loadout");
            data.Single(entry => (string)entry["name"] == "Start")["StartingEntityPositions"].AsArray().Add(System.Text.Json.Nodes.JsonNode.Parse(
                @"{ ""OffsetFromSpawn"": { ""X"": 10, ""Y"": 10 }, ""EntityBlueprint"": 6108 }"));
            change?.Invoke(data);
        });

        // Starts a host over the data folder that records to or plays the replay file, and follows
        // what it does.
        private static Session Start(string dataFolder, string record = null, string play = null)
        {
            var session = new Session { Host = new ExampleHost(dataFolder) { RecordReplay = record, PlayReplay = play } };
            session.Host.Controller.AfterSimTick += (frame, checksum) =>
            {
                session.Checksums[frame.Absolute] = checksum.Value;
                session.LastFrame = (int)frame.Absolute;
            };
            session.Host.Start();
            Carbon.Core.Events.IEventReceiver events = session.Host.Controller.SimEventSystem;
            session.Scout = MovementTests.Scout(session.Host);
            events.AddHandler<RecordChatCommandEvent>(e => session.Commands.Enqueue(((uint)session.LastFrame + 1, e.ChatText)));
            events.AddHandler<EnqueueAbilityOrderEvent>(e => session.Commands.Enqueue(((uint)session.LastFrame + 1,
                $"{e.Ability.Name} {e.IssuingCommander.Id} {(e.Targets.Count > 0 ? e.Targets[0].TargetPosition.ToString() : "")}")));
            events.AddHandler<EntityProducedEvent>(e => session.Trained = e.ProducedEntity);
            events.AddHandler<PositionChangedEvent>(e => session.At[e.Entity.Id] = e.NewPosition.XZ);
            events.AddHandler<SlotCommanderSwappedEvent>(e => session.Commands.Enqueue(((uint)session.LastFrame + 1,
                $"swap {e.OldSlot} -> {e.NewSlot}, slot 0 is #{session.Host.Slots.GetControlEntityByPlayerSlot(0).Id}")));
            return session;
        }

        private static void Chat(Session session, string text)
        {
#pragma warning disable 0618
            var chat = new RecordChatCommand();
#pragma warning restore 0618
            chat.Setup(new NetworkPlayerID(1), text, default(PlayerChatType));
            chat.Initialize(session.Host.Controller.LocalSimCommander);
            Assert.True(session.Host.Controller.ScheduleCommand(chat));
        }

        // The unit is sent to the point, and the session runs until it stands there.
        private static void Move(Session session, Entity<Sim> unit, Vector2 point)
        {
            SessionSteps.Cast(session.Host, "Move", unit, Target<Sim>.Create(new Vector3(point, Real.Zero)));
            Assert.True(session.Host.WaitUntil(() => session.At.TryGetValue(unit.Id, out Vector2 at) && (at - point).Magnitude < (Real)0.01, SessionSteps.Timeout));
        }

        // Records a session of two chat commands, a move of the start scout, the Barracks' training
        // of a scout, a move of the trained scout, and slot 0's swap to slot 1's commander, which
        // runs with a third chat, to the file; the session ends with its end command, which the
        // recording holds too.
        private static Session Record(string file, string dataFolder)
        {
            Session recording = Start(dataFolder, record: file);
            try
            {
                Chat(recording, "hello");
                Move(recording, recording.Scout, new Vector2(12, 8));
                Chat(recording, "again");
                Entity<Sim> barracks = Entity<Sim>.None;
                foreach (Entity<Sim> entity in recording.Host.Controller.EntitySystem.Query().HasAll<ProductionComponent>())
                {
                    barracks = entity;
                }
                SessionSteps.Cast(recording.Host, "Train Scout", barracks);
                Assert.True(recording.Host.WaitUntil(() => recording.Trained.IsValid, SessionSteps.Timeout));
                Move(recording, recording.Trained, new Vector2(30, 30));
                Entity<Sim> rival = recording.Host.Slots.GetControlEntityByPlayerSlot(1);
                ((ICommandScheduler)recording.Host.Controller).RequestSwapCommander(recording.Host.Slots.GetControlEntityByPlayerSlot(0), rival);
                Chat(recording, "swap");
                Assert.True(recording.Host.WaitUntil(() => recording.Host.Slots.GetControlEntityByPlayerSlot(0) == rival, SessionSteps.Timeout));
            }
            finally
            {
                SessionSteps.EndSession(recording.Host);
            }
            return recording;
        }

        // Plays the file back until the recorded end command ends the session.
        private static Session Play(string file, string dataFolder)
        {
            Session playback = Start(dataFolder, play: file);
            Assert.True(playback.Host.WaitUntil(() => playback.Host.Controller.ThreadsShouldExitNow, SessionSteps.Timeout));
            SessionSteps.EndSession(playback.Host);
            return playback;
        }

        [Fact]
        public void ARecordedSessionPlaysBackItsCommandsOnTheirFramesWithTheRecordedChecksums()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "replay-" + Guid.NewGuid().ToString("N") + ".rply");
            string dataFolder = WriteData();
            try
            {
                Session recording = Record(file, dataFolder);
                Assert.Equal(7, recording.Commands.Count);
                Assert.Equal(new Vector2(30, 30), recording.At[recording.Trained.Id]);

                Session playback = Play(file, dataFolder);

                Assert.Equal(recording.Commands.ToArray(), playback.Commands.ToArray());
                Assert.Equal(recording.Checksums.OrderBy(c => c.Key), playback.Checksums.OrderBy(c => c.Key));
                Assert.Null(playback.Host.Controller.DesyncDump);
                Assert.Equal(recording.At.OrderBy(a => a.Key), playback.At.OrderBy(a => a.Key));
            }
            finally
            {
                Directory.Delete(dataFolder, true);
                File.Delete(file);
            }
        }

        // Played over game data in which the scout is faster, the replay's first frame that the
        // scout moves on ends with another checksum than the recorded one: the playback reports
        // the desync on that frame and halts.
        [Fact]
        public void APlaybackFrameThatEndsWithAnotherChecksumThanRecordedIsADesyncOnThatFrame()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "replay-" + Guid.NewGuid().ToString("N") + ".rply");
            string recordedData = WriteData();
            string dataFolder = WriteData(data => data.Single(entry => (string)entry["name"] == "Scout mover")["MaximumSpeed"] = 5);
            Session recording = Record(file, recordedData);
            Session playback = Start(dataFolder, play: file);
            try
            {
                Assert.True(playback.Host.WaitUntil(() => playback.Host.Controller.DesyncDump != null, SessionSteps.Timeout));
                uint frame = (uint)playback.LastFrame;
                Assert.NotEqual(recording.Checksums[frame], playback.Checksums[frame]);
                Assert.Equal(recording.Checksums[frame - 1], playback.Checksums[frame - 1]);
                Assert.Contains($"Desync on frame {frame} ", playback.Host.Controller.DesyncDump);
                Thread.Sleep(150);
                Assert.Equal(frame, (uint)playback.LastFrame);
            }
            finally
            {
                playback.Host.Stop();
                Directory.Delete(recordedData, true);
                Directory.Delete(dataFolder, true);
                File.Delete(file);
            }
        }
    }
}
