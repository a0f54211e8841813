using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Carbon.Core;
using Carbon.Core.Collections;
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

        private bool mWereAnyPlayersDropped;
        private ServiceContext mHostContext;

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
        /// Without peers the local channel's frames count as received as soon as they are due:
        /// none before the game has started, so the tick thread waits for the start;
        /// once the game has started and the simulation has caught up, its next frame is pushed to
        /// the history as a local frame and becomes the current frame, which the interactive
        /// advance then simulates.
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
            if (mSession.IsMultiplayerSession || Paused || !mSim.GameStarted || mCurrentFrame > mSim.SimHead)
            {
                return;
            }
            mCurrentFrame = mSim.SimHead + 1;
            mHistory.PushMulti(mCurrentFrame);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string Debug_EmitSelfState()
        {
            return new StringBuilder()
                .AppendLine($"Current frame {mCurrentFrame}, last processed {mLastProcessedFrame}, sim head {mSim.SimHead}")
                .AppendLine($"Contiguous input to {mContiguousInputTo}, recovery to {mBufferRecoveryTo}, recovery ticks {mNumRecoveryTicks}, delayed ticks {mDelayedTicksRemaining}")
                .AppendLine($"Decoupled {mIsDecoupled}, stalled {mIsStalled}, paused {Paused}, players dropped {mWereAnyPlayersDropped}")
                .AppendLine($"Minimum frame delay {mMinimumSimFrameDelay}, backlogged ticks {mNumBackloggedTicks}, last result {mLastTickResult}, last frame time {mLastTickFrametime}")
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
        /// frame's consistency record, which is closed with the simulation checksum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdvanceSim(SimFrameNumber frame)
        {
            IConsistencyRecord record = mHistory.BeginFrameRecord(frame);
            mSim.Tick(frame, mNextCommands, record);
            mNextCommands.Clear();
            mHistory.EndFrameRecord(record, mSimChecksum);
            mCommandRouter.AdvanceHead(mSim.SimHead, mSimChecksum);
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
            mSim.DesyncDetected = true;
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
