/*
 * Runs two example hosts in one process as the two player slots of one lock-step game, joined
 * through a PeerNetwork, and checks that they stay in step. StartPeers writes data with a second
 * human slot, joins one session per slot, and hooks each controller's tick events to record
 * checksums, results and the frame of each map ping. It then starts both hosts and waits until
 * each has processed frame 3. Tests schedule BroadcastMapPingCommand pings and compare what each
 * peer recorded, and EndPeers schedules one SimCommandEnd and stops every host. The last test
 * drives the command buffer by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Carbon.Core.MP;
using Carbon.Core.Numerics.Q64;
using Carbon.Network;
using Carbon.Simulation.Commands;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // Lock-step play: two example hosts in one process, each a player slot of the same game data,
    // joined through the stand-in peer network.
    [Collection(ExampleHostCollection.Name)]
    public class LockstepTests
    {
        /// <summary>
        /// Bounds each WaitUntil; where its result is asserted, a peer that never gets there fails
        /// the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(10);

        // One peer of the game, with what it saw on its sim thread: each frame's checksum, and
        // (through the frame before it) the frame of each ping it ran.
        private sealed class Peer
        {
            public PeerSession Session;
            public ExampleHost Host;
            /// <summary>
            /// Keyed by absolute frame number; written by the AfterSimTick handler and read by the
            /// test thread, hence the concurrent collections.
            /// </summary>
            public readonly ConcurrentDictionary<uint, int> Checksums = new ConcurrentDictionary<uint, int>();
            public readonly ConcurrentQueue<SimControllerResultType> Results = new ConcurrentQueue<SimControllerResultType>();
            /// <summary>
            /// Frame, commander entity id and ping X of each ping run; X tells the pings of one
            /// test apart.
            /// </summary>
            public readonly ConcurrentQueue<(uint Frame, int Commander, Real X)> Pings = new ConcurrentQueue<(uint, int, Real)>();
            /// <summary>
            /// The last frame AfterSimTick reported; a ping handled after frame 7 ticked is logged
            /// as frame 8. volatile so each read sees the latest write.
            /// </summary>
            public volatile int LastFrame;

            /// <summary>
            /// How far this peer's simulation has got; the tests wait on this rather than on wall
            /// time.
            /// </summary>
            public uint Processed => Host.Frames.LastProcessedSimFrame.Absolute;
        }

        // The shipped data with a second human slot; each slot names its network player.
        private static string WriteData() => SessionSteps.WriteData(data =>
        {
            JsonArray loadouts = data[0]["PlayerLoadouts"].AsArray();
            // Slot 0 is network player 1 and the added slot 1 is player 2, matching the
            // NetworkPlayerID(slot + 1) each peer joins with in StartPeers.
            loadouts[0]["NetworkPlayerID"] = JsonNode.Parse(@"{ ""mValue"": 1 }");
            loadouts.Add(JsonNode.Parse(
                @"{ ""SlotID"": 1, ""Name"": ""Second"", ""PlayerType"": ""Human"", ""NetworkPlayerID"": { ""mValue"": 2 }, ""AlliedPlayerIndices"": [], ""HostilePlayerIndices"": [], ""Roster"": { ""Commander"": { ""ItemID"": 10, ""ItemLevel"": 0 } } }"));
        });

        private static Peer[] StartPeers()
        {
            // Both hosts are built from this one folder; it is deleted after both are constructed
            // and before either starts.
            string dataFolder = WriteData();
            PeerNetwork network = ExampleHost.CreatePeerNetwork();
            var peers = new Peer[2];
            for (int slot = 0; slot < peers.Length; ++slot)
            {
                // slot 0 joins as player 1 and slot 1 as player 2, so each host's slot matches its
                // loadout's NetworkPlayerID.
                var peer = new Peer { Session = network.Join(new NetworkPlayerID((ulong)slot + 1)) };
                peer.Host = new ExampleHost(dataFolder, peer.Session, slot);
                // Attached before Start so the checksum of every frame from 1 on is recorded,
                // which the checksum test reads.
                peer.Host.Controller.AfterSimTick += (frame, checksum) =>
                {
                    peer.Checksums[frame.Absolute] = checksum.Value;
                    peer.LastFrame = (int)frame.Absolute;
                };
                peer.Host.Controller.Ticked += (result, frame) => peer.Results.Enqueue(result);
                peers[slot] = peer;
            }
            Directory.Delete(dataFolder, true);
            foreach (Peer peer in peers)
            {
                peer.Host.Start();
                // Added after Start; no ping is scheduled until StartPeers returns, so none is
                // missed.
                peer.Host.Controller.SimEventSystem.AddHandler<MapPingRequestEvent>(e => peer.Pings.Enqueue(((uint)peer.LastFrame + 1, e.ForCommander.EntityId, e.AtPosition.X)));
            }
            foreach (Peer peer in peers)
            {
                // Both peers must be simulating before any test schedules a command.
                Assert.True(peer.Host.WaitUntil(() => peer.Processed >= 3, kTimeout));
            }
            return peers;
        }

        // The end scheduled on one peer runs on every peer still in the game.
        private static void EndPeers(params Peer[] peers)
        {
            // A single end command, scheduled on the first peer, is run by every peer still in the
            // game.
            peers[0].Host.Controller.ScheduleCommand(new SimCommandEnd());
            foreach (Peer peer in peers)
            {
                // Not asserted: teardown goes on to Stop even if a peer never reports that its
                // threads should exit.
                peer.Host.WaitUntil(() => peer.Host.Controller.ThreadsShouldExitNow, kTimeout);
            }
            // A short pause after the exit flag before Stop is called on each host.
            Thread.Sleep(50);
            foreach (Peer peer in peers)
            {
                peer.Host.Stop();
            }
        }

        private static void Ping(Peer peer, int x = 3, uint targetFrame = 0)
        {
            var ping = new BroadcastMapPingCommand();
            // The X of the ping position is what the Pings log records to tell pings apart.
            ping.Setup(MapPingType.AssistMePing, new Vector3(x, 0, 4));
            ping.Initialize(peer.Host.Controller.LocalSimCommander);
            // Callers that pass a target give a frame well past both peers' processed frame, so
            // every peer gets the command before it reaches that frame.
            ping.TargetFrame = targetFrame;
            // ScheduleCommand reports whether the command was accepted; a refusal fails the test
            // here.
            Assert.True(peer.Host.Controller.ScheduleCommand(ping));
        }

        [Fact]
        public void ACommandScheduledOnOnePeerRunsOnBothAtTheSameFrameForItsCommander()
        {
            Peer[] peers = StartPeers();
            try
            {
                // Distinct commanders let the logged Commander show whose ping ran.
                Assert.NotEqual(peers[0].Host.Controller.LocalSimCommander.EntityId, peers[1].Host.Controller.LocalSimCommander.EntityId);

                Ping(peers[1]);

                // The ping is scheduled on the second peer only, yet both peers must run it.
                Assert.True(peers[0].Host.WaitUntil(() => peers.All(p => p.Pings.Count == 1), kTimeout));
                (uint Frame, int Commander, Real X) first = peers[0].Pings.Single();
                (uint Frame, int Commander, Real X) second = peers[1].Pings.Single();
                // Same frame, same commander and same X on both peers.
                Assert.Equal(first, second);
                Assert.Equal(peers[1].Host.Controller.LocalSimCommander.EntityId, first.Commander);
            }
            finally
            {
                EndPeers(peers);
            }
        }

        // A tick's target never passes the current frame: each peer simulates only the frames
        // before its current frame.
        [Fact]
        public void APeerSimulatesNoFrameAtOrPastItsCurrentFrame()
        {
            Peer[] peers = StartPeers();
            try
            {
                var past = new ConcurrentQueue<uint>();
                foreach (Peer peer in peers)
                {
                    IFrameController frames = peer.Host.Frames;
                    peer.Host.Controller.AfterSimTick += (frame, checksum) =>
                    {
                        // Any frame at or past the current one is recorded as a violation.
                        if (frame >= frames.CurrentSimFrame)
                            past.Enqueue(frame.Absolute);
                    };
                }
                // Five frames past the first peer's progress when the handlers were added.
                uint until = peers[0].Processed + 5;

                Assert.True(peers[0].Host.WaitUntil(() => peers.All(p => p.Processed >= until), kTimeout));
                Assert.Empty(past);
            }
            finally
            {
                EndPeers(peers);
            }
        }

        [Fact]
        public void CommandsOfBothPeersForOneFrameRunInTheSameOrderOnBoth()
        {
            Peer[] peers = StartPeers();
            try
            {
                // Ten frames past the furthest peer, so all three pings reach both peers before
                // that frame runs.
                uint target = peers.Max(p => p.Processed) + 10;
                Ping(peers[0], 1, target);
                Ping(peers[0], 2, target);
                Ping(peers[1], 3, target);

                Assert.True(peers[0].Host.WaitUntil(() => peers.All(p => p.Pings.Count == 3), kTimeout));
                Assert.All(peers[0].Pings, ping => Assert.Equal(target, ping.Frame));
                // Identical sequences on both peers: the three commands for one frame run in one
                // order everywhere.
                Assert.Equal(peers[0].Pings.ToArray(), peers[1].Pings.ToArray());
                // The first peer's two pings keep the order it issued them in.
                Real[] firstPeers = peers[0].Pings.Where(p => p.Commander == peers[0].Host.Controller.LocalSimCommander.EntityId).Select(p => p.X).ToArray();
                Assert.Equal(new Real[] { 1, 2 }, firstPeers);
            }
            finally
            {
                EndPeers(peers);
            }
        }

        [Fact]
        public void ThePeersFrameChecksumsAgreeFrameAfterFrameAndChangeWithTheState()
        {
            Peer[] peers = StartPeers();
            try
            {
                Ping(peers[0]);
                Assert.True(peers[0].Host.WaitUntil(() => peers.All(p => p.Pings.Count == 1), kTimeout));
                uint pingFrame = peers[0].Pings.Single().Frame;
                Assert.True(peers[0].Host.WaitUntil(() => peers.All(p => p.Processed > pingFrame + 3), kTimeout));

                // From frame 1, the first ticked frame, through three frames past the ping, both
                // peers' checksums match.
                for (uint frame = 1; frame <= pingFrame + 3; ++frame)
                {
                    Assert.Equal(peers[0].Checksums[frame], peers[1].Checksums[frame]);
                }
                // The posted ping changes the state the frame leaves; the frames around it without
                // a change keep their checksum.
                Assert.Equal(peers[0].Checksums[pingFrame - 2], peers[0].Checksums[pingFrame - 1]);
                // The ping frame's checksum differs from the frame before it, so the checksum
                // reflects the state the ping leaves.
                Assert.NotEqual(peers[0].Checksums[pingFrame - 1], peers[0].Checksums[pingFrame]);
                Assert.Equal(peers[0].Checksums[pingFrame], peers[0].Checksums[pingFrame + 1]);
                // Matching checksums must also mean no peer reported a sync error.
                Assert.DoesNotContain(SimControllerResultType.SyncError, peers[0].Results);
            }
            finally
            {
                EndPeers(peers);
            }
        }

        [Fact]
        public void AStateChangedOnOnePeerOnlyIsReportedOnBothAsADesyncOnTheFrameItShows()
        {
            Peer[] peers = StartPeers();
            try
            {
                // On the second peer only, the ping also makes an entity.
                int strays = 0;
                // Registered on the second peer only; Interlocked.Increment lets only the first
                // ping make the stray entity, so the state differs on one peer only.
                peers[1].Host.Controller.SimEventSystem.AddHandler<MapPingRequestEvent>(e =>
                {
                    if (Interlocked.Increment(ref strays) == 1)
                    {
                        peers[1].Host.Controller.EntitySystem.CreateEntity("stray");
                    }
                });

                Ping(peers[0]);

                // Both peers, including the one whose state did not change, must report SyncError.
                Assert.True(peers[0].Host.WaitUntil(() => peers.All(p => p.Results.Contains(SimControllerResultType.SyncError)), kTimeout));
                uint pingFrame = peers[0].Pings.Single().Frame;
                Assert.Equal(pingFrame, peers[1].Pings.Single().Frame);
                // The checksums differ on the ping frame and agree on the frame before, so the
                // desync shows first on the ping frame.
                Assert.NotEqual(peers[0].Checksums[pingFrame], peers[1].Checksums[pingFrame]);
                Assert.Equal(peers[0].Checksums[pingFrame - 1], peers[1].Checksums[pingFrame - 1]);
                foreach (Peer peer in peers)
                {
                    // The trailing space keeps frame 12 from matching frame 123.
                    Assert.Contains($"Desync on frame {pingFrame} ", peer.Host.Controller.DesyncDump);
                    // The simulation halts at the desync.
                    uint halted = peer.Processed;
                    // Processed must not move during the pause.
                    Thread.Sleep(150);
                    Assert.Equal(halted, peer.Processed);
                }
            }
            finally
            {
                // A desynced game no longer runs commands: each host ends its own.
                foreach (Peer peer in peers)
                {
                    // Stop alone, without a scheduled end command.
                    peer.Host.Stop();
                }
            }
        }

        [Fact]
        public void APeerThatStopsSendingStallsTheOtherAtTheFrameItLacksUntilItsMessagesArrive()
        {
            Peer[] peers = StartPeers();
            try
            {
                // From here the second peer's inputs no longer reach the first.
                peers[1].Session.StopSending();

                // What the other peer sent before it stopped is handled within a tick or two.
                Assert.True(peers[0].Host.WaitUntil(() => peers[0].Host.Controller.Stalled, kTimeout));
                // The pause lets input the second peer sent before it stopped be used before the
                // stall frame is read.
                Thread.Sleep(150);
                uint stalledAt = peers[0].Processed;
                Thread.Sleep(300);
                // Unchanged over a further 300 ms: the first peer is held at one frame.
                Assert.Equal(stalledAt, peers[0].Processed);
                Assert.True(peers[0].Host.Controller.Stalled);
                Assert.Contains(SimControllerResultType.StalledOnInput, peers[0].Results);
                // The frame it waits at is the first whose input from the other peer it lacks.
                Assert.False(peers[0].Session.AreAllPlayersSynchronized(stalledAt));
                // Input is complete up to the frame before the stall and missing from the stall
                // frame on.
                Assert.True(peers[0].Session.AreAllPlayersSynchronized(stalledAt - 1));

                // With sending resumed, the held input arrives and both peers run on past the
                // stall.
                peers[1].Session.ResumeSending();

                Assert.True(peers[0].Host.WaitUntil(() => peers.All(p => p.Processed > stalledAt + 3), kTimeout));
                // Checksums still agree from two frames before to two after the stall frame, so
                // the stall did not put the peers out of step.
                for (uint frame = stalledAt - 2; frame <= stalledAt + 2; ++frame)
                {
                    Assert.Equal(peers[0].Checksums[frame], peers[1].Checksums[frame]);
                }
            }
            finally
            {
                EndPeers(peers);
            }
        }

        [Fact]
        public void APeerThatQuitsIsDroppedAndTheOtherPlaysOn()
        {
            Peer[] peers = StartPeers();
            try
            {
                peers[1].Session.Leave();
                // The quitting peer's simulation ends now; its teardown waits until the other's
                // has ended, as the sessions of one process share the components' static pools.
                peers[1].Host.Controller.ScheduleCommand(new SimCommandEnd());
                // Not asserted; the check that matters is the first peer's progress below.
                peers[1].Host.WaitUntil(() => peers[1].Host.Controller.ThreadsShouldExitNow, kTimeout);
                // Progress of the remaining peer when the other left.
                uint left = peers[0].Processed;

                // The remaining peer first reports a stall on the drop, then runs at least five
                // more frames and is no longer stalled.
                Assert.True(peers[0].Host.WaitUntil(() => peers[0].Results.Contains(SimControllerResultType.StalledOnPlayerDropSynchronization), kTimeout));
                Assert.True(peers[0].Host.WaitUntil(() => peers[0].Processed > left + 5, kTimeout));
                Assert.False(peers[0].Host.Controller.Stalled);

                // A ping from the remaining peer still runs with only one player in the game.
                Ping(peers[0]);
                Assert.True(peers[0].Host.WaitUntil(() => peers[0].Pings.Count == 1, kTimeout));
            }
            finally
            {
                // Only the first peer gets an end command, as the second has already ended its
                // simulation; its host is just stopped.
                EndPeers(peers[0]);
                peers[1].Host.Stop();
            }
        }

        // The command frame ring with a streamed channel reserved and nothing streamed in: reading
        // the first frame hands out no commands and moves the read head onto that frame.
        [Fact]
        public void ReadingAnEmptyFrameOfAStreamedChannelAdvancesTheReadHead()
        {
            // Both types are looked up by name in the simulation assembly and their members are
            // called through reflection.
            Type bufferType = typeof(Sim).Assembly.GetType("Carbon.Simulation.SimCommandBuffer");
            Type bufferInterface = typeof(Sim).Assembly.GetType("Carbon.Simulation.ISimCommandBuffer");
            object buffer = Activator.CreateInstance(bufferType, 64, 32, 4);
            bufferInterface.GetMethod("ReserveCommandChannel").Invoke(buffer, new object[] { false });
            bufferType.GetMethod("PrimeBuffer").Invoke(buffer, null);
            // Opens frame 1 for reading with nothing written into the reserved channel.
            bufferInterface.GetMethod("AdvanceWriteHorizon").Invoke(buffer, new object[] { new SimFrameNumber(1) });
            var commands = new Carbon.Core.Collections.Collection<Carbon.Core.IO.Streams.BinaryStreamReader>();
            // Fills the collection with one reader per command of the frame read.
            bufferInterface.GetMethod("ReleaseCommandFrameAndAdvance").Invoke(buffer, new object[] { commands });
            Assert.Empty(commands);
            // The read head moves onto frame 1 even though the frame held no commands.
            Assert.Equal(new SimFrameNumber(1), bufferInterface.GetProperty("ReadHead").GetValue(buffer));
        }
    }
}
