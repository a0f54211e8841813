using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.HealthChecking;
using Carbon.Core.MP;
using Carbon.Core.IO.Streams;
using Carbon.Core.Services;
using Carbon.Core.Threading.Lightweight;
using Carbon.Network;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    public sealed partial class SimController
    {
        /// <summary>
        /// Characters one part of a desync dump takes, to size its builder.
        /// </summary>
        private const int kDesyncDumpSizeEstimate = 4096;
        /// <summary>
        /// Pace of the recovery wait until the host's settings give another.
        /// </summary>
        private const int kDefaultSimTickPeriodMS = 33;

        // Set by the session's thread when a peer leaves, cleared by the drop branch of the tick.
        private volatile bool mWereAnyPlayersDropped;
        private ServiceContext mHostContext;

        /// <summary>
        /// The frame checksums lodged so far, the local one and the peers', to spot a frame that
        /// two peers finished with different checksums.
        /// </summary>
        private readonly ChecksumHistory mChecksumHistory;
        /// <summary>
        /// The peers' commands by the frame they run on, kept from their arrival until the frame
        /// runs.
        /// </summary>
        private readonly SortedDictionary<uint, List<SimCommandBase>> mRemoteCommands;
        /// <summary>
        /// A frame sent to the peers that waits for their input, with the local commands it was
        /// sent with (null while no frame waits).
        /// </summary>
        private SimFrameNumber mAwaitedFrame;
        private SimCommandBase[] mAwaitedCommands;
        /// <summary>
        /// The commands of the frame being run, the players' and the controller's, kept while a
        /// replay records, for the frame's record.
        /// </summary>
        private readonly Collection<SimCommandBase> mReplayFrameCommands = new Collection<SimCommandBase>();

        /// <summary>
        /// Raised on the sim thread after each frame with the frame's checksum.
        /// </summary>
        public event AfterSimTickHandler AfterSimTick;

        /// <summary>
        /// What the controller, the slots, the buffer, the history and the session held when a
        /// desync or a break-off was handled (null before), for the host to submit.
        /// </summary>
        public string DesyncDump => mSim?.DesyncDump;

        /// <summary>
        /// Set once the simulation has thrown or ended, so the host's other threads stop too.
        /// </summary>
        public bool ThreadsShouldExitNow { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }

        /// <summary>
        /// The host hands in its session, where fatal errors go, and the co-task processor whose
        /// primary thread the tick loop reports progress for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimController(ISession session, IErrorReporter errorReporter, CoTaskProcessorBase taskProcessor)
        {
            mSession = session;
            mErrorReporter = errorReporter;
            mTaskProcessor = taskProcessor;
            mSimChecksum = Checksum.MakeInitializedChecksum();
            mMessageHandler = new SessionGameMessageHandler(session.Game);
            mCommandSorter = new List<SimCommandBase>(kMaxActionsPerFrame);
            mNextCommands = new Collection<SimCommandBase>();
            mCommandScratchpad = new Collection<BinaryStreamReader>();
            mSimCommandComparer = new SimCommandBaseComparer();
            kStallNotificationDelay = System.TimeSpan.FromMilliseconds(kDefaultStallNotificationThresholdMS);
            kReplayChecksumValidation = true;
            mSimTickPeriodMS = kDefaultSimTickPeriodMS;
            mNumBackloggedTicks = 0;
            mChecksumHistory = new ChecksumHistory(this);
            mRemoteCommands = new SortedDictionary<uint, List<SimCommandBase>>();
        }

        /// <summary>
        /// The controller needs nothing added beside it; it keeps the context so the simulation it
        /// creates can be set up below it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IDependentSubsystem.AddSubsystemDependents(ServiceContext context)
        {
            mHostContext = context;
        }

        /// <summary>
        /// The local channel's frames count as received as soon as they are due: none before the
        /// game has started, so the tick thread waits for the start; once the game has started and
        /// the simulation has caught up, its next frame is pushed to the history as a local frame
        /// and becomes the current frame, which the interactive advance then simulates as soon as
        /// every peer's input for it is in (without peers at once). With peers, the messages they
        /// sent are handled first. While a dropped player or a desync waits for its tick the local
        /// frame holds at the head (the wait for the peers' input ends), so that the tick takes the
        /// drop or the desync branch; after a drop the frame a peer was awaited for runs on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReceiveLocalFrame()
        {
            // Until the game has started there is no frame to simulate: the thread waits for the
            // start (or the end) at the recovery pace instead of ticking nothing.
            while (!mSim.GameStarted && !mSim.IsSimulationOver && !mSim.HasExceptionHappened)
            {
                mCommandBuffer.Wait((int)mSimTickPeriodMS);
            }
            if (mSession.IsMultiplayerSession)
            {
                TickNet();
            }
            if (mSim.DesyncDetected || mWereAnyPlayersDropped)
            {
                mCurrentFrame = mSim.SimHead;
                mIsStalled = false;
                return;
            }
            if (Paused || !mSim.GameStarted || mCurrentFrame > mSim.SimHead)
            {
                return;
            }
            mCurrentFrame = mSim.SimHead + 1;
            mHistory.PushMulti(mCurrentFrame);
        }

        /// <summary>
        /// Hands back the local commands of a frame that was sent before and still waits for its
        /// peers; false for a frame not sent yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TakeAwaitedFrame(SimFrameNumber frame, ref Span<SimCommandBase> commands)
        {
            if (mAwaitedCommands == null || mAwaitedFrame != frame)
            {
                return false;
            }
            commands = mAwaitedCommands;
            mAwaitedCommands = null;
            return true;
        }

        /// <summary>
        /// Keeps a sent frame's local commands until its peers' input is in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AwaitFrame(SimFrameNumber frame, Span<SimCommandBase> commands)
        {
            mAwaitedFrame = frame;
            mAwaitedCommands = commands.ToArray();
        }

        /// <summary>
        /// A peer's frame of commands: the commands its sender issued itself (the first
        /// localCommandCount of the packet) belong to the sender's slot commander and wait for
        /// their frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReceiveRemoteCommands(NetworkPlayerID playerID, SimFrameNumber frame, int localCommandCount, BinaryStreamReader reader)
        {
            Span<SimCommandBase> received = mCommandBuffer.DeserializeCommandPacket(reader);
            Entity<Sim> owner = mPlayerSlotManager.GetPlayerSlotByNetworkID(playerID) >= 0
                ? mPlayerSlotManager.GetControlEntityByNetworkID(playerID)
                : Entity<Sim>.None;
            if (!mRemoteCommands.TryGetValue(frame.Absolute, out List<SimCommandBase> commands))
            {
                commands = new List<SimCommandBase>();
                mRemoteCommands.Add(frame.Absolute, commands);
            }
            for (int i = 0; i < received.Length && i < localCommandCount; ++i)
            {
                received[i].Initialize(owner);
                received[i].Frame = frame;
                commands.Add(received[i]);
            }
        }

        /// <summary>
        /// The peers' commands for the frame join the local ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddRemoteCommands(SimFrameNumber frame, ref Span<SimCommandBase> commands)
        {
            if (!mRemoteCommands.Remove(frame.Absolute, out List<SimCommandBase> remote))
            {
                return;
            }
            var all = new SimCommandBase[commands.Length + remote.Count];
            commands.CopyTo(all);
            remote.CopyTo(all, commands.Length);
            commands = all;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRemoteChecksumMessage(NetworkPlayerID playerID, SessionGameMessageBase msg)
        {
            var message = (SimChecksumMessage)msg;
            LodgeFrameChecksum(message.ForFrame, message.CheckSum);
        }

        /// <summary>
        /// A frame that two peers finished with different checksums is a desync on that frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LodgeFrameChecksum(SimFrameNumber frame, int checksum)
        {
            if (mChecksumHistory.LodgeChecksum(checksum, frame, out _) && !mSim.DesyncDetected)
            {
                mRemoteDesyncFrame = frame;
                mRemoteDesyncReceivedTime = mTickStopwatch.ElapsedMilliseconds;
                mSim.DesyncDetected = true;
                Log.Warning($"Desync on frame {frame.Absolute}: the peers' checksums for it differ");
            }
        }

        /// <summary>
        /// A peer left the session: the session no longer waits for its input after the last frame
        /// it sent, and the tick drops it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPlayerLeft(NetworkPlayerID player)
        {
            Log.Info(nameof(SimController), $"{player} left the session and is dropped");
            mWereAnyPlayersDropped = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string Debug_EmitSelfState()
        {
            return new StringBuilder()
                .AppendLine($"Current frame {mCurrentFrame}, last processed {mLastProcessedFrame}, sim head {mSim.SimHead}")
                .AppendLine($"Contiguous input to {mContiguousInputTo}, recovery to {mBufferRecoveryTo}, recovery ticks {mNumRecoveryTicks}, delayed ticks {mDelayedTicksRemaining}")
                .AppendLine($"Decoupled {mIsDecoupled}, stalled {mIsStalled}, paused {Paused}, players dropped {mWereAnyPlayersDropped}")
                .AppendLine($"Minimum frame delay {mMinimumSimFrameDelay}, backlogged ticks {mNumBackloggedTicks}, last result {mLastTickResult}, last frame time {mLastTickFrametime}")
                .AppendLine($"Desync on frame {mRemoteDesyncFrame.Absolute} (noticed at {mRemoteDesyncReceivedTime} ms), broken off {mSim.HasBrokenOff}")
                .ToString();
        }

        /// <summary>
        /// Runs one frame of recorded commands: they are sorted by CommandOrder and dispatched in
        /// that order, then the simulation advances by the frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteCommandsAndAdvanceSim(List<SimCommandBase> commands, SimFrameNumber frame)
        {
            commands.Sort(mSimCommandComparer);
            foreach (SimCommandBase command in commands)
            {
                if (mSim.TargetedCommandHandler.TryDispatch(command))
                {
                    mHistory.LogCommandExecuted(command, frame, mReplayService.ExecutionContext);
                }
                mSim.CommandPool.Release(command);
            }
            AdvanceSim(frame);
        }

        /// <summary>
        /// Simulates the frame once the players' commands have run: the commands the controller
        /// queued for the frame itself (a slot swap) run with it, then the processors step under the
        /// frame's consistency record, which is closed with the frame's checksum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdvanceSim(SimFrameNumber frame)
        {
            IConsistencyRecord record = mHistory.BeginFrameRecord(frame);
            mSim.Tick(frame, mNextCommands, record);
            NoteReplayFrameCommands(mNextCommands.Items);
            mNextCommands.Clear();
            // The frame's checksum starts from the seed and takes what the frame's record gathered
            // (the processors' elements, the entities alive, the events posted), so it shows the
            // state the frame left.
            mSimChecksum.ComputeHash(mSim.GetConsistencyChecksumSeed());
            mSimChecksum.Add(((ConcreteConsistencyRecord)record).ConsistencyChecksum);
            mHistory.EndFrameRecord(record, mSimChecksum);
            // A recording replay takes the frame's commands (the players', then the controller's) with
            // the checksum the frame ended with.
            if (mReplayService.IsRecording)
            {
                mReplayService.SimReplay.WriteCommandsForFrame(frame, mSimChecksum, mReplayFrameCommands);
            }
            mReplayFrameCommands.Clear();
            mCommandRouter.AdvanceHead(mSim.SimHead, mSimChecksum);
            if (mSession.IsMultiplayerSession)
            {
                // The peers compare every frame's checksum: ours is lodged beside theirs and sent.
                LodgeFrameChecksum(frame, mSimChecksum.Value);
                mSession.SendGameMessage(new SimChecksumMessage { CheckSum = mSimChecksum.Value, ForFrame = frame });
            }
            AfterSimTick?.Invoke(frame, mSimChecksum.Value);
        }

        /// <summary>
        /// A replay frame whose recorded checksum differs from this run's marks a desync.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateChecksum(Checksum expectedChecksum, uint frame, List<NetworkPlayerID> participants)
        {
            if (expectedChecksum.Value == mSimChecksum.Value)
            {
                return;
            }
            Log.Warning($"Replay checksum mismatch on frame {frame}: recorded {expectedChecksum}, simulated {mSimChecksum}, {participants.Count} participant(s)");
            // The desync dump names the frame, as it does for the peers' checksums.
            mRemoteDesyncFrame = SimFrameNumber.FromAbsolute(frame);
            mRemoteDesyncReceivedTime = mTickStopwatch.ElapsedMilliseconds;
            mSim.DesyncDetected = true;
        }

        /// <summary>
        /// Keeps the frame's commands, in the order they run, while a replay records.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NoteReplayFrameCommands(ReadOnlySpan<SimCommandBase> commands)
        {
            if (mReplayService.IsRecording)
            {
                foreach (SimCommandBase command in commands)
                {
                    mReplayFrameCommands.Add(command);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SimulationStalled(uint frame, uint startingFrame)
        {
            Log.Warning($"Replay stalled on frame {frame}, {frame - startingFrame} frame(s) after it started");
            mDebugMPInfoService.IncrementStallCounter("Replay");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleMetricsForReplayFrame(int accelerationSpeed)
        {
            mSimProfiler.SetPatch(SimProfilerCategory.CostRatioTimeModifierOrTimePausedMode, accelerationSpeed);
        }
    }
}
