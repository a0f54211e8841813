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
    // Replays: a session of the example host records its commands to a replay file, and a second
    // host plays the file back through the controller's playback, which checks each frame's
    // recorded checksum.
    [Collection(ExampleHostCollection.Name)]
    public class ReplayTests
    {
        // What a session did: each frame's checksum, the commands that ran by the frame they ran
        // on, and where the scout stood last.
        private sealed class Session
        {
            public ExampleHost Host;
            public readonly ConcurrentDictionary<uint, int> Checksums = new ConcurrentDictionary<uint, int>();
            public readonly ConcurrentQueue<(uint Frame, string Command)> Commands = new ConcurrentQueue<(uint, string)>();
            public volatile int LastFrame;
            public Vector2 ScoutAt;
        }

        // Starts a host over the data folder (null: the shipped data) that records to or plays the
        // replay file, and follows what it does.
        private static Session Start(string record = null, string play = null, string dataFolder = null)
        {
            var session = new Session { Host = new ExampleHost(dataFolder ?? System.IO.Path.Combine(AppContext.BaseDirectory, "data")) { RecordReplay = record, PlayReplay = play } };
            session.Host.Controller.AfterSimTick += (frame, checksum) =>
            {
                session.Checksums[frame.Absolute] = checksum.Value;
                session.LastFrame = (int)frame.Absolute;
            };
            session.Host.Start();
            Carbon.Core.Events.IEventReceiver events = session.Host.Controller.SimEventSystem;
            Entity<Sim> scout = MovementTests.Scout(session.Host);
            events.AddHandler<RecordChatCommandEvent>(e => session.Commands.Enqueue(((uint)session.LastFrame + 1, e.ChatText)));
            events.AddHandler<EnqueueAbilityOrderEvent>(e => session.Commands.Enqueue(((uint)session.LastFrame + 1, $"{e.Ability.Name} {e.IssuingCommander.Id} {e.Targets[0].TargetPosition}")));
            events.AddHandler<PositionChangedEvent>(e => session.ScoutAt = e.Entity == scout ? e.NewPosition.XZ : session.ScoutAt);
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

        // The scout is sent to the point, and the session runs until it stands there.
        private static void Move(Session session, Vector2 point)
        {
            SessionSteps.Cast(session.Host, "Move", MovementTests.Scout(session.Host), Target<Sim>.Create(new Vector3(point, Real.Zero)));
            Assert.True(session.Host.WaitUntil(() => (session.ScoutAt - point).Magnitude < (Real)0.01, SessionSteps.Timeout));
        }

        // Records a session of two chat commands and two moves to the file; the session ends with
        // its end command, which the recording holds too.
        private static Session Record(string file)
        {
            Session recording = Start(record: file);
            try
            {
                Chat(recording, "hello");
                Move(recording, new Vector2(12, 8));
                Chat(recording, "again");
                Move(recording, new Vector2(12, 11));
            }
            finally
            {
                SessionSteps.EndSession(recording.Host);
            }
            return recording;
        }

        // Plays the file back until the recorded end command ends the session.
        private static Session Play(string file, string dataFolder = null)
        {
            Session playback = Start(play: file, dataFolder: dataFolder);
            Assert.True(playback.Host.WaitUntil(() => playback.Host.Controller.ThreadsShouldExitNow, SessionSteps.Timeout));
            SessionSteps.EndSession(playback.Host);
            return playback;
        }

        [Fact]
        public void ARecordedSessionPlaysBackItsCommandsOnTheirFramesWithTheRecordedChecksums()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "replay-" + Guid.NewGuid().ToString("N") + ".rply");
            try
            {
                Session recording = Record(file);
                Assert.Equal(4, recording.Commands.Count);
                Assert.Equal(new Vector2(12, 11), recording.ScoutAt);

                Session playback = Play(file);

                Assert.Equal(recording.Commands.ToArray(), playback.Commands.ToArray());
                Assert.Equal(recording.Checksums.OrderBy(c => c.Key), playback.Checksums.OrderBy(c => c.Key));
                Assert.Null(playback.Host.Controller.DesyncDump);
                Assert.Equal(recording.ScoutAt, playback.ScoutAt);
            }
            finally
            {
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
            string dataFolder = SessionSteps.WriteData(data => data.Single(entry => (string)entry["name"] == "Scout mover")["MaximumSpeed"] = 5);
            Session recording = Record(file);
            Session playback = Start(play: file, dataFolder: dataFolder);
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
                Directory.Delete(dataFolder, true);
                File.Delete(file);
            }
        }
    }
}
