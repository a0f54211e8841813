/*
 * Runs a lockstep simulation on its own tick thread and keeps it in step with network peers or a
 * replay. SetUp builds the simulation and takes its history store, router, validator and command
 * buffer, then starts the thread that runs Tick. Tick waits on the command buffer, checks whether
 * a frame may run, and TickSim picks one branch: advance, stall, player drop, disconnect or
 * desync. Local commands come in through ScheduleCommand; remote frames come through
 * OnRemoteSimMessage, which moves the contiguous-input and recovery-target frames that the advance
 * path reads. Services must be bound before SetUp, and SetUp must run before PrimeSimulation or
 * BeginSimulation. The file also holds GameOverRequest and PlayerSlotManager, which maps player
 * slots to commander entities and network IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ZenmevelDebug;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.HealthChecking;
using Carbon.Core.IO.Streams;
using Carbon.Core.MP;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Services;
using Carbon.Core.Threading;
using Carbon.Core.Threading.Lightweight;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Profiler;
using Carbon.Network;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    public sealed partial class SimController : ISimController
                                      , ICommandScheduler
                                      , IFrameController
                                      , IDependentSubsystem
                                      , ISetUp
                                      , IUse<IAsynchronousEventSystem>
                                      , IUse<PlayerSlotManager>
                                      , IUse<ISimulationMetrics>
                                      , IUse<ISimControllerMetrics>
                                      , IUse<IUserActionMetrics>
                                      , IUse<ScopeBasedProfiler<SimProfilerCategory>>
                                      , IUse<ICoTaskRegistry>
                                      , IUse<ReplayService>
                                      , IUse<IDebugMultiplayerInfoService>
    {
        private const int kMaxActionsPerFrame = 16;
        private const int kMaxRetainedConsistencyRecords = 64;
        private const double kLocalDesyncGraceDetectionTimeS = 5.0;

        /// <summary>
        /// Orders commands by CommandOrder, lowest first. Two commands with equal CommandOrder
        /// compare as 0, so this comparer does not separate them.
        /// </summary>
        private class SimCommandBaseComparer : Comparer<SimCommandBase>
        {
            public override int Compare(SimCommandBase a, SimCommandBase b) => a.CommandOrder.CompareTo(b.CommandOrder);
        }

        private enum EDesyncDetectionMode
        {
            Simple,
            Hierarchical,
            Detailed
        }

        private static readonly Name sInjectedDesyncLabel = Name.Create("Zenmevel.Debugging.InjectedDesync");
        private const string kSimTickThreadName = "SimController Tick";
        private const string kNetworkTickThreadName = "SimController MP Send";

        /// <summary>
        /// Raised on the tick thread after each tick that ran TickSim. It carries that tick's
        /// result and the current frame after TickFinalize has moved it.
        /// </summary>
        public event SimTickResult Ticked;
        /// <summary>
        /// Raised with (true, false) when a GameOverEvent arrives from the external event system.
        /// </summary>
        public event SimulationPauseState OnSimulationPauseStateChanged;

        /// <summary>
        /// The setter only writes the value into a profiler patch and nothing on the controller
        /// stores it, so the value cannot be read back here. BeginSimulation sets it to 1.
        /// </summary>
        public float TimeScale
        {
            set => mSimProfiler.SetPatch(SimProfilerCategory.CostRatioTimeModifierOrTimePausedMode, value);
        }

        public EntitySystem<Sim> EntitySystem => mSim.EntitySystem;
        public Entity<Sim> LocalSimCommander => mSim.LocalCommander;

        /// <summary>
        /// The current frame is the frame the controller aims to reach. The last processed frame is
        /// the simulation head copied at the end of each tick.
        /// </summary>
        SimFrameNumber IFrameController.CurrentSimFrame => mCurrentFrame;
        SimFrameNumber IFrameController.LastProcessedSimFrame => mLastProcessedFrame;
        Real IFrameController.TicksPerSecond => mSim.TicksPerSecond;

        /// <summary>
        /// True while a frame waits for input it lacks from a peer. It is cleared when a frame has
        /// all its input or when the stalled branch runs.
        /// </summary>
        public bool Stalled => mIsStalled;
        /// <summary>
        /// After each wait, the tick loop clears this flag unless a game-over request is active. A
        /// pause therefore lasts only while a game-over request is active. While paused and
        /// coupled, no tick runs and the wait blocks until commands arrive.
        /// </summary>
        public bool Paused { get; set; }

        public IEventReceiver SimEventSystem => mSim.GameEventSystem;

        /// <summary>
        /// Starts unsignalled and is handed to the simulation in SetUp. After an OK tick the loop
        /// checks it with a 1 ms wait. If it is signalled, the loop resets it, spins the lag
        /// watchdog, then signals it again. OnSimException also signals it.
        /// </summary>
        public readonly ManualResetEvent SimWaitWatchdog = new ManualResetEvent(false);

        private readonly TimeSpan kStallNotificationDelay;
        /// <summary>
        /// If a new tick starts more than this many milliseconds after the previous one, the tick
        /// loop raises mStallEventFired once.
        /// </summary>
        private const int kDefaultStallNotificationThresholdMS = 500;

        /// <summary>
        /// When set, replay playback compares the recorded checksums against each frame it
        /// validates.
        /// </summary>
        private readonly bool kReplayChecksumValidation;

        private readonly SimCommandBaseComparer mSimCommandComparer;

        private ISession                            mSession;
        private Sim.Simulation                      mSim;
        private IConsistencyRecordStore             mHistory;
        private IErrorReporter                      mErrorReporter;
        private CoTaskProcessorBase                 mTaskProcessor;
        /// <summary>
        /// Each tick branch writes its result here. TickSimOnAdvance may change it to
        /// StalledOnInput, and it is passed to Ticked and to the watchdog check.
        /// </summary>
        private SimControllerResultType             mLastTickResult;
        private float                               mLastTickFrametime;
        /// <summary>
        /// Started in SetUp. Its raw ticks time each tick, and its milliseconds time the gaps
        /// between ticks for stall detection.
        /// </summary>
        private System.Diagnostics.Stopwatch        mTickStopwatch;
        /// <summary>
        /// Stopwatch ticks taken when TickSim starts. TickFinalize subtracts this value from the
        /// current reading to get the tick's frame time.
        /// </summary>
        private long                                mLastTick;
        private long                                mIdleBegin;
        /// <summary>
        /// The advance branch runs only while this frame is past the simulation head. TickFinalize
        /// adds mNumRecoveryTicks to it on every tick.
        /// </summary>
        private SimFrameNumber                      mCurrentFrame;
        private SimFrameNumber                      mLastProcessedFrame;
        /// <summary>
        /// The latest frame up to which remote input is known to be contiguous. OnRemoteSimMessage
        /// moves it forward only to a frame next to its current value.
        /// </summary>
        private SimFrameNumber                      mContiguousInputTo;
        /// <summary>
        /// The frame the interactive advance runs up to. A value above _1 means recovery is in
        /// progress. It is reset to _0 once the head catches up and this target is behind the
        /// current frame, which makes the next horizon calculation establish new parameters.
        /// </summary>
        private SimFrameNumber                      mBufferRecoveryTo;
        private SimFrameNumber                      mRemoteDesyncFrame;
        private long                                mRemoteDesyncReceivedTime;

        private Commands.ISimCommandValidator       mCommandValidator;
        private ICommandRouter                      mCommandRouter;
        private ISimCommandBuffer                   mCommandBuffer;
        private ReplayService                       mReplayService;
        private IDebugMultiplayerInfoService        mDebugMPInfoService;
        private Dictionary<string, DebugMultiplayerParticipantInfo> mDebugParticipantInfo;

        /// <summary>
        /// The channel registered with the command buffer in SetUp. Every local command is enqueued
        /// under it.
        /// </summary>
        private ID<ISimCommandBuffer>               mLocalBufferChannel;

        /// <summary>
        /// Scratch list handed to SortCommandsForTick each time a frame's commands are sorted.
        /// </summary>
        private readonly List<SimCommandBase>                             mCommandSorter;
        /// <summary>
        /// Receives the InternalSlotSwap command that a pending commander swap adds during frame
        /// dispatch.
        /// </summary>
        private readonly Collection<SimCommandBase>                       mNextCommands;
        /// <summary>
        /// A stack of stream readers. Retarget commands push their FinalCommands reader here during
        /// dispatch, and the advance path drains it after the frame. OnRemoteSimMessage pops one to
        /// reuse for an incoming packet when its capacity is large enough.
        /// </summary>
        private readonly Collection<BinaryStreamReader>                   mCommandScratchpad;

        /// <summary>
        /// True when the simulation head has reached the current frame, or while a frame waits for
        /// peers. It decides the wait timeout and whether a pause blocks ticking.
        /// </summary>
        private bool                                mIsDecoupled;
        private bool                                mIsStalled;
        private bool mHasPlayerDropBeenLogged;
        /// <summary>
        /// Ensures the stall warning in WaitForNextSimUpdate is written once per controller.
        /// </summary>
        private bool mHasSimStallBeenLogged;
        private bool mHasDesyncBeenLogged;

        /// <summary>
        /// Set by RequestSwapCommander. It is cleared, and the swap command is queued, when the
        /// next frame's command is dispatched.
        /// </summary>
        private bool                                mAllowSlotSwap;
        private int                                 mSwapSlot;
        /// <summary>
        /// The grace ticks left before recovery starts adding frames. While this is above zero, the
        /// horizon stays at the head and no frames run.
        /// </summary>
        private int                                 mDelayedTicksRemaining;
        /// <summary>
        /// Extra frames allowed beyond the last processed frame, on top of the minimum frame delay,
        /// in both the readiness check and the decoupling check.
        /// </summary>
        private int                                 mNumBackloggedTicks;
        /// <summary>
        /// The number of frames TickFinalize adds to the current frame. It equals
        /// RecoveryFramesPerTick while recovering past the grace ticks, and 0 otherwise.
        /// </summary>
        private int                                 mNumRecoveryTicks;

        private IAsynchronousEventSystem            mExternalEventSystem;
        private SimulationBaseSettings              mSessionSettings;
        private ISimulationMetrics                  mSimMetrics;
        private ISimControllerMetrics               mControlMetrics;
        private IUserActionMetrics                  mUAMetrics;
        private ProfilerHooks                       mSimProfilerHooks;
        private ScopeBasedProfiler<SimProfilerCategory>       mSimProfiler;
        private ICoTaskRegistry                     mCoTaskRegistry;
        private PlayerSlotManager                   mPlayerSlotManager;
        /// <summary>
        /// Set in BeginSimulation and required to lie within 1 to 1000. It is added to the last
        /// processed frame to bound how far the head may run ahead.
        /// </summary>
        private uint mMinimumSimFrameDelay;
        private const uint kInitialBookStrapFrameDelay = 3;
        /// <summary>
        /// Used as the minimum frame delay when the settings give none, or give 2000 or more.
        /// Multiplayer and campaign sessions both fall back to 1.
        /// </summary>
        private const uint kMinimumMultiplayerFrameDelay = 1;
        private const uint kMinimumCampaignFrameDelay = 1;
        private const uint kMaxFrameDelayMS = 1000; //1000 ms (1 second) max delay
        /// <summary>
        /// TearDown waits at most this many milliseconds for the tick thread to end.
        /// </summary>
        private const int kTaskJoinMilliseconds = 200;
        /// <summary>
        /// The wait timeout used while recovering, and in single-player sessions while decoupled.
        /// </summary>
        private uint mSimTickPeriodMS;
        /// <summary>
        /// Stopwatch milliseconds when the last tick began. The tick loop compares the current time
        /// against it to detect a stall.
        /// </summary>
        private long mStallStart;
        /// <summary>
        /// Set when the gap since the last tick exceeds the threshold, and cleared after the next
        /// tick runs. The flag is raised at most once per gap.
        /// </summary>
        private bool mStallEventFired;

        /// <summary>
        /// Hashed with the simulation's consistency seed in BeginSimulation.
        /// </summary>
        private readonly Checksum                                             mSimChecksum;
        private readonly SessionGameMessageHandler                            mMessageHandler;
        private Thread                                                        mTickThread;

        /// <summary>
        /// Routes queued message processing to the simulation thread, then initializes the
        /// simulation with the host context. The simulation exists only after SetUp has run.
        /// </summary>
        public void PrimeSimulation()
        {
            this.mMessageHandler.QueueProcessingTarget = MessageQueueProcessingTarget.SimThread;
            this.mSim.Initialize(this.mHostContext);
        }

        /// <summary>
        /// Decoupled sessions flush runtime events first. The method then picks and checks the
        /// minimum frame delay, seeds the checksum, binds the message handlers and bootstraps the
        /// simulation. It ends by resetting the replay mode, the time scale and the timing
        /// baselines.
        /// </summary>
        public void BeginSimulation()
        {
            if(this.mSession.IsDecoupled)
                this.FlushEvents();
            // Example: a setting of 40 is used as is, while 2500 falls back to 1. A setting of 0
            // passes the under-2000 test but then fails the range check below and throws.
            var settingsMinSimFrameDelay = this.mSessionSettings.MinSimFrameDelayMS;
            if (settingsMinSimFrameDelay.HasValue && settingsMinSimFrameDelay.Value < 2000)
                this.mMinimumSimFrameDelay = settingsMinSimFrameDelay.Value;
            else
                this.mMinimumSimFrameDelay = this.mSession.IsMultiplayerSession
                    ? SimController.kMinimumMultiplayerFrameDelay
                    : SimController.kMinimumCampaignFrameDelay;
            if (this.mMinimumSimFrameDelay < 1U || this.mMinimumSimFrameDelay > 1000U)
                throw new IllegalStateException(string.Format("The minimum simulation controller frame delay {0} is outside of the safety range of {1}-{2} milliseconds", mMinimumSimFrameDelay, 1U, 1000U));
            this.mSimChecksum.ComputeHash(this.mSim.GetConsistencyChecksumSeed());
            // Existing handlers are cleared before the simulation and checksum messages are bound
            // to this controller's handlers.
            this.mSession.Game.ClearMessageHandlers();
            this.mSession.Game.RegisterMessageHandler<SessionGameMessageSim>(new SessionGameMessageHandler<SessionGameMessageSim>(this.OnRemoteSimMessage));
            this.mSession.Game.RegisterMessageHandler<SimChecksumMessage>(new SessionGameMessageHandler<SimChecksumMessage>(this.OnRemoteChecksumMessage));
            this.mSim.Bootstrap();
            // The mode says what the session does: it plays a replay back, records one, or neither.
            this.mReplayService.ReplayMode = this.mReplayService.Running ? ReplayMode.ReplayingGame : this.mReplayService.IsRecording ? ReplayMode.RecordingGame : ReplayMode.ReplaysDisabled;
            this.TimeScale = 1f;
            // Resetting the baselines here makes the first frame time and idle time count from the
            // start of the simulation, not from SetUp.
            this.mLastTick = this.mTickStopwatch.ElapsedTicks;
            this.mIdleBegin = this.mLastTick;
        }

        /// <summary>
        /// The message handlers are removed before the buffers and lists are emptied. Then the
        /// replay recording is closed, the simulation is torn down, and the compute object ID
        /// counter starts again.
        /// </summary>
        public void EndSimulation()
        {
            this.mSession.Game.ClearMessageHandlers();
            this.mCommandBuffer.Drain();
            this.mCommandSorter.Clear();
            this.mNextCommands.Clear();
            this.mCommandScratchpad.Clear();
            this.mReplayService.CloseReplayRecording();
            this.mSim.Teardown();
            ComputeObject.ResetObjectID();
        }

        /// <summary>
        /// Honoured only when the old commander holds slot 0; any other slot ignores the request. A
        /// new commander that holds no slot gives a swap slot of -1. The swap is carried out by the
        /// InternalSlotSwap added during the next frame's dispatch.
        /// </summary>
        void ICommandScheduler.RequestSwapCommander(Entity<Sim> oldCommander, Entity<Sim> newCommander)
        {
            if (this.mPlayerSlotManager.GetPlayerSlotByControlEntity(oldCommander) != 0)
                return;
            // The swap takes the new commander's slot.
            this.mSwapSlot = this.mPlayerSlotManager.GetPlayerSlotByControlEntity(newCommander);
            this.mAllowSlotSwap = true;
        }

        private void GameOverEventHandler(GameOverEvent ev)
        {
            this.OnSimulationPauseStateChanged?.Invoke(true, false);
        }

        /// <summary>
        /// Stamps the local slot hash and the routed frame, and validates the command unless
        /// validation is turned off in the dev options. A rejected command is released to the pool
        /// before the method returns false or throws, so the caller must not touch it afterwards.
        /// An accepted command is enqueued on the local channel and recorded in the history.
        /// </summary>
        public bool ScheduleCommand(SimCommandBase command)
        {
            command.OriginatingPlayerSlotNetworkHash = (byte) this.mSim.LocalCommanderNetworkHash;
            command.Frame = this.mCommandRouter.DetermineDelay(command.TargetFrame);
            if (!DevOptions.DisableCommandValidation)
            {
                ISimCommandValidator commandValidator = this.mCommandValidator;
                if (!commandValidator.ValidateCommand(command))
                {
                    // The operators group as (multiplayer and start-or-pause case) or accept-host.
                    // A rejected CMDAcceptHost therefore returns false in any session, while a
                    // rejected start or pause returns false only in multiplayer under the stated
                    // conditions. Every other rejection throws.
                    if (this.mSession.IsMultiplayerSession && ((command is SimCommandStart && !this.mSim.GameStarted) ||
                        (command is CMDRequestPauseTargeted && !this.mSim.AllowPauseRequests)) ||
                        (command is CMDAcceptHost))
                    {
                        this.mSim.CommandPool.Release(command);
                        return false;
                    }
                    else
                    {
                        this.mSim.CommandPool.Release(command);
                        throw new IllegalStateException(message: "Invalid command detected");
                    }
                }
            }

            this.mCommandBuffer.Enqueue(command, this.mLocalBufferChannel);
            // The history records the command at its frame plus 3, or at the current frame when
            // its frame is infinite. Example: frame 100 is recorded at 103.
            this.mHistory.LogLocalCommand(command, command.Frame.IsInfinite ? this.mCurrentFrame : command.Frame + 3U);
            return true;
        }

        public void FlushEvents()
        {
            // Processes only the events the external system marks as runtime events.
            this.mExternalEventSystem.Process(x => x.IsRuntimeEvent);
        }

        /// <summary>
        /// Loops until the simulation reports an exception or its end. Each pass waits for input,
        /// clears the pause and stall flags as allowed, then ticks if the readiness check passes.
        /// </summary>
        private void Tick()
        {
            this.InitializeSimThreadAffinity();
            while (!this.mSim.HasExceptionHappened && !this.mSim.IsSimulationOver)
            {
                this.WaitForNextSimUpdate();
                if (!this.mSim.GameOverRequest.IsActive)
                {
                    if (this.Paused)
                        this.Paused = false;
                    // Only the flag is raised here; the gap is measured from the start of the last
                    // tick that ran.
                    if (!this.mStallEventFired && this.mTickStopwatch.ElapsedMilliseconds - this.mStallStart >
                        kDefaultStallNotificationThresholdMS)
                    {
                        this.mStallEventFired = true;
                    }
                }

                if (this.IsPresReadyForTick())
                {
                    // The stall timer restarts at every tick, so only a gap between ticks longer
                    // than the threshold raises the flag.
                    this.mStallStart = this.mTickStopwatch.ElapsedMilliseconds;
                    this.TickSim();
                    this.mSimMetrics.TrackTotalSimFrames(this.mCurrentFrame - 0U);
                    this.Ticked?.Invoke(this.mLastTickResult, this.mCurrentFrame);
                    this.mStallEventFired = false;
                    // The spin runs only if the event is already signalled after an OK tick. It is
                    // held reset during the spin and signalled again afterwards.
                    if (this.mLastTickResult == SimControllerResultType.OK && SimWaitWatchdog.WaitOne(1))
                    {
                        SimWaitWatchdog.Reset();
                        this.mSim.SpinForLagWatchdog();
                        SimWaitWatchdog.Set();
                    }
                }
            }
        }

        /// <summary>
        /// The Conditional attribute removes every call to this method unless FEATURE_THREAD_CHECK
        /// is defined.
        /// </summary>
        [System.Diagnostics.Conditional("FEATURE_THREAD_CHECK")]
        private void InitializeSimThreadAffinity()
        {
            ThreadAffinity.AssociateWithCurrentThread(ThreadAffinity.AffinityTypes.SimThread);
        }

        /// <summary>
        /// A recovery target of _0 or _1 means no recovery is in progress.
        /// </summary>
        private bool IsRecovering() => this.mBufferRecoveryTo > SimFrameNumber._1;

        /// <summary>
        /// While coupled and paused, no tick runs. Otherwise a tick runs when the current frame is
        /// next to the head, or when the head is below the last processed frame plus delay and
        /// backlog, or during recovery. Example: last processed 100, delay 1, backlog 0 gives a
        /// horizon of 101, so a head of 100 may tick and a head of 101 may not unless recovering.
        /// </summary>
        private bool IsPresReadyForTick()
        {
            if (!this.mIsDecoupled && this.Paused)
                return false;
            if (this.mCurrentFrame.IsNextTo(this.mSim.SimHead))
                return true;
            SimFrameNumber futureHorizon = this.mLastProcessedFrame + (this.mMinimumSimFrameDelay + this.mNumBackloggedTicks);
            return this.mSim.SimHead < futureHorizon || this.IsRecovering();
        }

        private void WaitForNextSimUpdate()
        {
            // A timeout of 0 polls the buffer, -1 waits until commands arrive, and the tick period
            // paces recovery and, without peers, the next local frame.
            int time = 0;
            // When stalled, the timeout stays 0, so the buffer is polled and the warning is
            // written only once.
            if (this.Paused)
                time = -1;
            else if (this.IsRecovering())
                time = (int) this.mSimTickPeriodMS;
            else if (this.mIsDecoupled)
                time = this.mSession.IsMultiplayerSession ? -1 : (int) this.mSimTickPeriodMS;
            else if (this.mIsStalled)
            {
                if (!this.mHasSimStallBeenLogged)
                {
                    Log.Warning("[C] Sim Hitch Detected, likely due to exceeding DecoupledMaxBacklog");
                    this.mHasSimStallBeenLogged = true;
                }
            }

            // Any exception from the wait or from receiving the local frame is logged and marks
            // the simulation as failed. This ends the tick loop after the current pass.
            try
            {
                this.mCommandBuffer.Wait(time);
                this.ReceiveLocalFrame();
            }
            catch (Exception ex)
            {
                Log.Error("Lag Watchdog: SimController.TryScheduleCommand threw an exception!");
                Log.HandleException(ex);
                this.mSim.ExceptionHappened = true;
            }
        } 

        /// <summary>
        /// The branches are checked in order, so advancing whenever the current frame is past the
        /// head wins over stall, player drop, broken session and desync. TickFinalize runs after
        /// every branch.
        /// </summary>
        private void TickSim()
        {
            this.mLastTick = this.mTickStopwatch.ElapsedTicks;
            if (this.mCurrentFrame > this.mSim.SimHead)
                this.TickSimOnAdvance();
            else if (this.mIsStalled)
                this.TickSimOnStalled();
            else if (this.mWereAnyPlayersDropped)
                this.TickSimOnPlayerDropSync();
            else if (this.mSession.State == SessionState.BrokenOff)
                this.TickSimOnNetworkDisconnect();
            else if (this.mSim.DesyncDetected)
                this.TickSimOnDesync();
            else
                Log.Error("[C] Unexpected, TickSim on interactive");
            this.TickFinalize();
        }

        /// <summary>
        /// A running replay plays up to the current frame, while an interactive session advances to
        /// the recovery target. The result becomes StalledOnInput only when the tick ran no frame
        /// while stalled.
        /// </summary>
        private void TickSimOnAdvance()
        {
            SimFrameNumber headBefore = this.mSim.SimHead;
            if (this.mReplayService.Running)
            {
                this.TickSimOnAdvanceReplay(this.mCurrentFrame);
                this.mReplayService.TickFinalize();
            }
            else
                this.TickSimOnAdvanceInteractive(this.mBufferRecoveryTo);

            // A tick that could run no frame, for the input it lacks from a peer, reports the stall.
            this.mLastTickResult = this.mIsStalled && this.mSim.SimHead == headBefore ? SimControllerResultType.StalledOnInput : SimControllerResultType.OK;
        }

        /// <summary>
        /// Computes the frame horizon and runs frames from the head up to it, one per loop. For
        /// each frame it takes the commands, sends them to peers unless local-only, and checks that
        /// every player has sent that frame. A complete frame has its merged, sorted commands
        /// dispatched and the simulation advanced. The first incomplete frame is parked, and the
        /// loop stops stalled.
        /// </summary>
        private void TickSimOnAdvanceInteractive(SimFrameNumber targetFrame)
        {
            this.mIsDecoupled = false;
            SimFrameNumber absoluteMaxHead = this.mLastProcessedFrame + (this.mMinimumSimFrameDelay + this.mNumBackloggedTicks);
            SimFrameNumber simulationHead = this.mSim.SimHead;
            if ((simulationHead == this.mCurrentFrame) & absoluteMaxHead <= targetFrame)
                this.mIsDecoupled = true;

            // The horizon may advance the recovery target and counters, or may equal the head
            // during grace ticks, in which case no frame runs.
            SimFrameNumber frame = this.CalculateUpdatedFrameHorizon(simulationHead);
            // A horizon of 250000 or more runs no frames and is only logged.
            if (frame.Absolute < 250000U)
            {
                // Starts empty. Each frame refills it, either from a parked frame or from the
                // command buffer.
                Span<SimCommandBase> commands = new Span<SimCommandBase>();
                SimFrameNumber expiredFrame = SimFrameNumber.Infinity;
                SimFrameNumber expiredLogicalFrame = SimFrameNumber.Infinity;
                for (; simulationHead < frame; ++simulationHead)
                {
                    this.mDebugMPInfoService.RawData["Local Player"].Latest = $"Sending To {frame.Absolute} Remaining Backlog {frame.Absolute - simulationHead.Absolute}";
                    // The history is pushed to the horizon once; later frames in the same loop
                    // find it already there.
                    if (this.mHistory.LatestPushedFrame < frame)
                        this.mHistory.PushMulti(frame);
                    // A frame sent before that still waits for its peers keeps the commands it was
                    // sent with: it is neither consumed nor sent again.
                    bool awaited = this.TakeAwaitedFrame(simulationHead, ref commands);
                    if (!awaited)
                        this.mCommandBuffer.ConsumeCommandsForFrame(simulationHead, ref commands, 0);
                    var localOnly = false;
                    // In replication sessions, one LocalOnlyConsistentCommand makes the whole
                    // frame local. The frame is then neither sent to peers nor held for their
                    // input.
                    if (commands.Length > 0 && this.mSession.SessionType == SessionType.Replication)
                    {
                        for (int index = 0; !localOnly && index < commands.Length; ++index)
                            localOnly = commands[index] is LocalOnlyConsistentCommand;
                    }

                    if (!localOnly)
                    {
                        if (!awaited)
                        {
                            // The message carries the local buffer's command count, the frame
                            // number and the commands. Each sent command is then logged in the
                            // history as a remote command.
                            this.mSession.SendGameMessage(new SessionGameMessageSim(false, (byte) this.mCommandBuffer.LocalBufferCommandCount, simulationHead.Absolute, commands));
                            for (int index = 0; index < commands.Length; ++index)
                                this.mHistory.LogRemoteCommand(commands[index]);
                        }
                        // Pending game messages are dispatched before the synchronization check,
                        // including for a frame that was parked earlier.
                        this.mMessageHandler.DispatchGameMessages();
                    }

                    // The entry is replaced on every frame, so it shows only the last frame sent
                    // and its remaining backlog.
                    this.mDebugMPInfoService.RawData["Local Player"] = new DebugMultiplayerParticipantInfo
                    {
                        Frame = simulationHead.Absolute,
                        Backlog = frame.Absolute - simulationHead.Absolute,
                        Count = commands.Length,
                        Latest = $"Sent to {frame.Absolute}"
                    };

                    this.mIsDecoupled = false;
                    if (localOnly || this.mSession.AreAllPlayersSynchronized(simulationHead.Absolute))
                    {
                        this.mIsStalled = false;
                        // The peers' commands for the frame join the local ones; they are sorted by
                        // CommandOrder before dispatch, so every peer executes the same frame in the
                        // same order.
                        this.AddRemoteCommands(simulationHead, ref commands);
                        this.mCommandBuffer.SortCommandsForTick(ref commands, this.mCommandSorter);
                        this.NoteReplayFrameCommands(commands);
                        foreach (var command in commands)
                        {
                            try
                            {
                                // A CMDDev0 without cheats enabled throws here. The catch below
                                // turns this into a warning, and the command is still released.
                                if (command is CMDDev0 && !DevOptions.DebugCheatsEnabled)
                                    throw new IllegalStateException("Cheats not enabled");

                                if (this.mSim.TargetedCommandHandler.TryDispatch(command))
                                {
                                    this.mHistory.LogCommandExecuted(command, simulationHead, this.mReplayService.ExecutionContext);
                                    if (command.IsRetarget())
                                        mCommandScratchpad.Add(((RetargetPendingCommand) command).FinalCommands);
                                }
                                else
                                    Log.Warning($"Command {command.GetType()} not handled by {this.mSim.TargetedCommandHandler.GetType().Name} during advancement");
                                // A pending swap is queued on the first command dispatched after
                                // the request, targeted at the frame now running.
                                if (mAllowSlotSwap)
                                {
                                    mAllowSlotSwap = false;
                                    mNextCommands.Add(new InternalSlotSwap
                                    {
                                        HightlightSlot = mSwapSlot,
                                        TargetFrame = simulationHead.Absolute
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning($"Exception while handling command {command.GetType()}, modders should check integrity of custom command handling for {command.ThingId}");
                                Log.Exception(ex);
                            }
                            // Every command goes back to the pool after dispatch, whether it was
                            // handled, unhandled or threw.
                            this.mSim.CommandPool.Release(command);
                        }

                        // Readers left by retarget commands are read after the frame. The first
                        // byte picks whether the command buffer or the simulation deserializes the
                        // packet. The resulting commands are sorted and released without being
                        // dispatched. Empty or fully read readers are simply dropped.
                        while (this.mCommandScratchpad.Count > 0)
                        {
                            var reader = this.mCommandScratchpad.PopLast();
                            if (reader.BaseStream.Position < reader.Length)
                            {
                                SimCommandSource source = (SimCommandSource) reader.ReadByte();
                                Span<SimCommandBase> finalCommands = source != SimCommandSource.Sim ? this.mCommandBuffer.DeserializeCommandPacket(reader) : this.mSim.DeserializeCommandPacket(reader);
                                this.mCommandBuffer.SortCommandsForTick(ref finalCommands, this.mCommandSorter);
                                foreach (SimCommandBase command in finalCommands)
                                    this.mSim.CommandPool.Release(command);
                            }
                        }
                        // With its commands run, the simulation steps the frame and its head moves past it.
                        this.AdvanceSim(simulationHead);
                    }
                    else
                    {
                        // The frame waits, stalled, for the input it lacks from a peer.
                        this.AwaitFrame(simulationHead, commands);
                        this.mIsStalled = true;
                        this.mIsDecoupled = true;
                        break;
                    }
                }
            }
            else
                Log.Error("Frame overflow encountered, simulation is broken");

            // After the loop the controller is decoupled only if the head reached the current
            // frame. A recovery target behind the current frame is then reset, so the next horizon
            // calculation starts over.
            this.mIsDecoupled = simulationHead == this.mCurrentFrame;
            if (this.mIsDecoupled && this.mBufferRecoveryTo < this.mCurrentFrame)
                this.mBufferRecoveryTo = SimFrameNumber._0;
            this.mLastTickResult = SimControllerResultType.OK;
        }

        /// <summary>
        /// Plays frames from the later of the replay start and the head, up to the earlier of the
        /// replay end and the target. Each step executes the generated commands and may validate a
        /// checksum. It then runs the replay logic and metrics.
        /// </summary>
        private void TickSimOnAdvanceReplay(SimFrameNumber targetFrame)
        {
            List<NetworkPlayerID> participants = new List<NetworkPlayerID>(this.mPlayerSlotManager.NetworkPlayerIDMap);
            this.mHistory.SetInitialPlayerCount(participants.Count);
            this.mHistory.InitializeReplayStream();
            IReplayCommandGen gen = this.mReplayService.CurrentCommandGenerator;
            IReplayChecksumProvider checksumProvider = this.mReplayService.CurrentChecksumProvider;
            uint startingFrame = System.Math.Max(this.mReplayService.BeginningFrame, this.mSim.SimHead.Absolute);
            uint endingFrame = System.Math.Min(this.mReplayService.EndingFrame, targetFrame.Absolute);
            int accelerationSpeed = 1;
            // The step uses the frame jump read during the previous pass. Example: starting at 10
            // with a jump of 4, the next frame is 14.
            for (uint frame = startingFrame; frame < endingFrame; frame += (uint) accelerationSpeed)
            {
                uint rawFrame = frame;
                accelerationSpeed = this.mReplayService.NextFrameJump;
                List<SimCommandBase> commandBatch = new List<SimCommandBase>();
                gen.GetCommandsForFrame(rawFrame, accelerationSpeed, commandBatch);
                foreach (SimCommandBase simCommandBase in commandBatch)
                    this.mHistory.LogLocalCommand(simCommandBase, rawFrame);
                // The head is read before execution, and this pre-execution frame is the one
                // passed to checksum validation.
                SimFrameNumber currentFrame = this.mSim.SimHead;
                this.ExecuteCommandsAndAdvanceSim(commandBatch, currentFrame);
                // In play-along mode, local commands in the buffer are discarded after each replay
                // frame.
                if (this.mReplayService.PlayAlongMode)
                    this.mCommandBuffer.Drain();
                if (this.kReplayChecksumValidation)
                {
                    Checksum expectedChecksum;
                    // Checksums are checked only on frames that the current jump divides evenly
                    // and that have a recorded checksum.
                    if (rawFrame % accelerationSpeed == 0 && checksumProvider.TryGetChecksumForFrame(rawFrame, out expectedChecksum))
                        ValidateChecksum(expectedChecksum, currentFrame.Absolute, participants);
                }
                if (this.mIsStalled)
                    SimulationStalled(rawFrame, startingFrame);
                this.mReplayService.TickReplayLogic();
                this.HandleMetricsForReplayFrame(accelerationSpeed);
            }
        }

        /// <summary>
        /// Clears the stall and marks the debug entry. It then schedules a SimCommandEnd and
        /// enqueues it on the local channel without validation, logging it the same way
        /// ScheduleCommand does. An active replay recording is closed, and the tick reports
        /// Disconnect.
        /// </summary>
        private void TickSimOnStalled()
        {
            this.mIsStalled = false;
            if (!mDebugMPInfoService.RawData.TryGetValue("Local Player", out DebugMultiplayerParticipantInfo localPlayer))
                this.mDebugMPInfoService.RawData["Local Player"] = localPlayer = new DebugMultiplayerParticipantInfo();
            localPlayer.Network = localPlayer.Network + " Stalled";
            localPlayer.Latest += " (Remote Disconnect)";
            SimCommandBase command = this.mCommandRouter.ScheduleCommand(new SimCommandEnd { IsRemote = false });
            command.OriginatingPlayerSlotNetworkHash = (byte) this.mSim.LocalCommanderNetworkHash;
            command.Frame = this.mCommandRouter.DetermineDelay(command.TargetFrame);
            this.mCommandBuffer.Enqueue(command, this.mLocalBufferChannel);
            mHistory.LogLocalCommand(command, command.Frame.IsInfinite ? this.mCurrentFrame : command.Frame + 3U);
            if (this.mReplayService.IsActive)
                this.mReplayService.CloseReplayRecording();
            this.mLastTickResult = SimControllerResultType.Disconnect;
        }

        /// <summary>
        /// Clearing the drop flag first means the next tick does not take this branch again unless
        /// another drop is reported.
        /// </summary>
        private void TickSimOnPlayerDropSync()
        {
            this.mWereAnyPlayersDropped = false;
            if (this.mReplayService.IsActive)
                this.mReplayService.CloseReplayRecording();
            if (!mDebugMPInfoService.RawData.TryGetValue("Local Player", out DebugMultiplayerParticipantInfo localPlayer))
                this.mDebugMPInfoService.RawData["Local Player"] = localPlayer = new DebugMultiplayerParticipantInfo();

            localPlayer.Latest += " (Remote Disconnect)";
            this.mLastTickResult = SimControllerResultType.StalledOnPlayerDropSynchronization;
        }

        /// <summary>
        /// Flags the simulation as desynced and broken off, and rebuilds the dump on every tick
        /// while the session stays broken off.
        /// </summary>
        private void TickSimOnNetworkDisconnect()
        {
            this.mSim.DesyncDetected = true;
            this.mSim.HasBrokenOff = true;
            this.mSim.DesyncDump = this.CreateDesyncDump();
            if (!mDebugMPInfoService.RawData.TryGetValue("Local Player", out DebugMultiplayerParticipantInfo localPlayer))
                this.mDebugMPInfoService.RawData["Local Player"] = localPlayer = new DebugMultiplayerParticipantInfo();

            localPlayer.Latest += " (Remote Disconnect)";
            this.mLastTickResult = SimControllerResultType.Disconnect;
        }

        /// <summary>
        /// Rebuilds the dump on every tick, logs it once, and stops a running replay after the
        /// first SyncError result.
        /// </summary>
        private void TickSimOnDesync()
        {
            this.mSim.DesyncDetected = true;
            this.mSim.DesyncDump = this.CreateDesyncDump();
            // The sim halts on a desync and takes this branch every tick; the dump is logged once.
            if (!this.mHasDesyncBeenLogged)
            {
                this.mHasDesyncBeenLogged = true;
                Log.Exception(new IllegalStateException(this.mSim.DesyncDump));
            }
            if (!mDebugMPInfoService.RawData.TryGetValue("Local Player", out DebugMultiplayerParticipantInfo localPlayer))
                this.mDebugMPInfoService.RawData["Local Player"] = localPlayer = new DebugMultiplayerParticipantInfo();

            localPlayer.Latest += " (Desync)";
            this.mLastTickResult = SimControllerResultType.SyncError;
            if (!this.mReplayService.Running)
                return;
            this.mReplayService.Stop();
        }

        /// <summary>
        /// Moves the current frame forward by the recovery ticks and records the head as processed.
        /// Frame time is measured in raw stopwatch ticks, not milliseconds. It signals the threads
        /// to exit once the simulation has failed or ended.
        /// </summary>
        private void TickFinalize()
        {
            this.mCurrentFrame += this.mNumRecoveryTicks;
            this.mLastProcessedFrame = this.mSim.SimHead;
            Real amountOfTime = (Real) (uint) (this.mTickStopwatch.ElapsedTicks - this.mLastTick);
            this.mLastTickFrametime = Carbon.Core.Numerics.Q64.Convert.ToSingle(amountOfTime);
            this.mSimProfiler.SetPatch(SimProfilerCategory.SimController, this.mLastTickFrametime);
            // Reports how many frames the current frame is ahead of the processed head.
            this.mSimProfiler.SetPatch(SimProfilerCategory.SimControllerDestinationMinusHead, this.mCurrentFrame - this.mLastProcessedFrame);
            this.mSimMetrics.TrackTickTime(amountOfTime);

            if (this.mSim.HasExceptionHappened || this.mSim.IsSimulationOver)
                this.ThreadsShouldExitNow = true;
                
            this.mTaskProcessor.ReportPrimaryThreadProgress();
        }

        /// <summary>
        /// Outside recovery, sets a fresh target and grace count and returns that target with no
        /// recovery ticks. During recovery, steps the target by RecoveryFramesPerTick, capped at
        /// the current frame. It returns the head while grace ticks remain. Example: current 120,
        /// target 100, 5 per tick, no grace: target 105, 5 recovery ticks, returns 105.
        /// OnRemoteSimMessage also calls this, so both paths change these counters.
        /// </summary>
        private SimFrameNumber CalculateUpdatedFrameHorizon(SimFrameNumber effectiveSimulationHead)
        {
            bool recovering;
            if (!this.IsRecovering())
            {
                recovering = false;
                SimFrameNumber bufferTo;
                int graceTicks;
                this.EstablishRecoveryParameters(effectiveSimulationHead, out bufferTo, out graceTicks);
                this.mBufferRecoveryTo = bufferTo;
                this.mDelayedTicksRemaining = graceTicks;
            }
            else
            {
                SimFrameNumber nextTo = this.mBufferRecoveryTo + this.mSessionSettings.RecoveryFramesPerTick;
                // Recovery continues only while the stepped target is still behind the current
                // frame; the target never goes past the current frame.
                recovering = nextTo < this.mCurrentFrame;
                this.mBufferRecoveryTo = nextTo.Clamp(this.mCurrentFrame);
            }
            if (recovering)
            {
                if (this.mDelayedTicksRemaining > 0)
                {
                    --this.mDelayedTicksRemaining;
                    this.mNumRecoveryTicks = 0;
                    return effectiveSimulationHead;
                }
                this.mNumRecoveryTicks = (int) this.mSessionSettings.RecoveryFramesPerTick;
            }
            else
                this.mNumRecoveryTicks = 0;
            return this.mBufferRecoveryTo;
        }

        /// <summary>
        /// Starts from the contiguous input frame when it is next to the given frame, and otherwise
        /// from the given frame. Grace ticks are the frames to the next contiguous frame beyond the
        /// minimum delay. Example: from 100, contiguous 104, delay 1 gives 3 grace ticks and target
        /// 104. Contiguous 101 gives 0 grace and target 101, limited to 100 plus the per-tick
        /// recovery step.
        /// </summary>
        private void EstablishRecoveryParameters(SimFrameNumber from, out SimFrameNumber bufferTo, out int graceTicks)
        {
            SimFrameNumber nextCo = this.mHistory.NextContiguousFrameFrom(this.mContiguousInputTo.IsNextTo(from) ? this.mContiguousInputTo : from);
            graceTicks = System.Math.Max(0, (int) (nextCo - from - this.mMinimumSimFrameDelay));
            bufferTo = graceTicks == 0 ? nextCo.Clamp(from + this.mSessionSettings.RecoveryFramesPerTick) : nextCo.AssertNotInfinity("Cannot recover from infinity!");
            Log.Debug("SimController", $"RecoveryParameters: Contiguous To {nextCo.Absolute} Grace Ticks {graceTicks} Target {bufferTo.Absolute}");
        }

        /// <summary>
        /// Dispatches the message handler's queued game messages.
        /// </summary>
        private void TickNet()
        {
            this.mMessageHandler.DispatchGameMessages();
        }

        private string CreateDesyncDump()
        {
            // Capacity grows with the history length. Example: a length of 10 reserves three times
            // the estimate. The sections follow in a fixed order: controller, slots, command
            // buffer, history, session. Replay status is appended only while the replay service is
            // active.
            StringBuilder builder = new StringBuilder(kDesyncDumpSizeEstimate * (this.mHistory.Length / 4 + 1))
                .AppendLine("Submitting SimController state...")
                .AppendLine(this.Debug_EmitSelfState()).AppendLine()
                .AppendLine("Submitting PlayerSlotManager state...")
                .AppendLine(this.mPlayerSlotManager.Debug_EmitSelfState()).AppendLine()
                .AppendLine("Submitting SimulationBase state...")
                .AppendLine(this.mCommandBuffer.Debug_EmitSelfState()).AppendLine()
                .AppendLine("Submitting ConsistencyRecordStore state...")
                .AppendLine(this.mHistory.Debug_EmitSelfState()).AppendLine()
                .AppendLine("Submitting Session status dump....")
                .AppendLine(this.mSession.ToString()).AppendLine()
                .AppendLine("=== dump terminal ===").AppendLine().AppendLine();
            if (this.mReplayService.IsActive)
                return builder.AppendLine("Submitting Replay status dump...").AppendLine(this.mReplayService.GetStatus()).ToString();
            return builder.ToString();
        }

        /// <summary>
        /// Marking the exception ends the tick loop after its current pass. An active replay is
        /// stopped, and the watchdog event is signalled, which releases any thread waiting on it
        /// before the fatal report is posted.
        /// </summary>
        private void OnSimException(Exception exception)
        {
            this.mSim.HasExceptionHappened = true;
            if (this.mReplayService.IsActive)
                this.mReplayService.EmergencyStop();
            this.SimWaitWatchdog.Set();
            this.mErrorReporter.PostReport(new ErrorReport(ErrorReportSeverity.Fatal, "Sim Exception", "Crash within SimController", exception));
        }

        /// <summary>
        /// Subscribed to the session's transport exceptions in SetUp. It only marks the simulation
        /// as failed and reports the error.
        /// </summary>
        private void OnReplicationException(Exception exception)
        {
            this.mSim.HasExceptionHappened = true;
            this.mErrorReporter.PostReport(new ErrorReport(ErrorReportSeverity.Fatal, "Replication Exception", "Crash within SimController", exception));
        }

        /// <summary>
        /// Ignored once the history is closed, and frame 0 throws. Otherwise it copies the packet
        /// into a reused or new little-endian reader and logs and hands the commands on. It then
        /// updates the contiguity for that player. When the player's contiguity moves the overall
        /// contiguous frame forward by one step, it recalculates the horizon and may raise the
        /// recovery target.
        /// </summary>
        private void OnRemoteSimMessage(NetworkPlayerID playerID, SessionGameMessageBase msg)
        {
            if (this.mHistory.Closed)
            {
                Log.Info("mHistory Closed!");
            }
            else
            {
                SessionGameMessageSim message = (SessionGameMessageSim) msg;
                SimFrameNumber simFrameNumber = SimFrameNumber.FromAbsolute(message.AbsoluteFrame);
                if (simFrameNumber == SimFrameNumber._0)
                    throw new Exception();
                int packetSize = message.GetPacketSize();
                // A scratchpad reader is reused only if its capacity holds the packet. Otherwise a
                // new reader of exactly the packet size is made.
                BinaryStreamReader binaryStreamReader = this.mCommandScratchpad.Count <= 0 ? null : this.mCommandScratchpad.PopLast();
                this.mHistory.PushFrame(simFrameNumber, playerID);
                if (binaryStreamReader != null && binaryStreamReader.Capacity < packetSize)
                    binaryStreamReader = null;
                if (binaryStreamReader == null)
                    binaryStreamReader = new BinaryStreamReader(packetSize, Endianness.Little);
                else
                    binaryStreamReader.SetPosition(0, SeekOrigin.Begin);
                binaryStreamReader.PutBytes(message.Data, packetSize);
                this.mHistory.LogRemoteCommands(playerID, simFrameNumber, packetSize, binaryStreamReader);
                this.ReceiveRemoteCommands(playerID, simFrameNumber, message.LocalCommandCount, binaryStreamReader);
                SimFrameNumber latestContiguousFromPlayer = this.mHistory.GetLatestContiguousFromPlayer(playerID);
                bool hasContiguity = true;
                try
                {
                    this.mHistory.GetLatestContiguousFromFrom(this.mContiguousInputTo, ref hasContiguity);
                }
                catch (Exception ex)
                {
                    // If the contiguity lookup fails before any frame has been reached, the method
                    // returns here and skips the contiguity update and the debug entries.
                    if (this.mCurrentFrame == SimFrameNumber._0)
                        return;
                    Log.Warning(ex.Message);
                }

                // Every thousandth contiguous frame from a player writes a summary of all recorded
                // frames to the log.
                if (latestContiguousFromPlayer.Absolute % 1000U == 0U)
                    Log.Info(nameof(SimController), $"Contiguity Summary {playerID}: {latestContiguousFromPlayer.Absolute} All {String.Join(",", mHistory.GetRecordedFrames().Select(x => x.Absolute).ToArray())}");
                if (latestContiguousFromPlayer > this.mContiguousInputTo && latestContiguousFromPlayer.IsNextTo(this.mContiguousInputTo))
                {
                    this.mContiguousInputTo = latestContiguousFromPlayer;
                    SimFrameNumber frameNumber = this.CalculateUpdatedFrameHorizon(this.mContiguousInputTo);
                    // The target only moves forward, and only to a horizon below 250000.
                    if (frameNumber.Absolute < 250000U && this.mBufferRecoveryTo < frameNumber)
                        this.mBufferRecoveryTo = frameNumber;
                }

                this.mDebugMPInfoService.RawData[playerID.ToString()] = new DebugMultiplayerParticipantInfo()
                {
                    Network = $"Latest Receipt: {simFrameNumber.Absolute}",
                    Count = message.Data.Length,
                    Latest = $"{mContiguousInputTo.Absolute}"
                };
                this.mDebugMPInfoService.RawData["Local Player"].Latest = $"Recieved {simFrameNumber.Absolute} From {playerID}";
            }
        }

        /// <summary>
        /// The wrapped hooks are handed to the simulation in SetUp, so the profiler must be bound
        /// first.
        /// </summary>
        void IUse<ScopeBasedProfiler<SimProfilerCategory>>.Bind(
            ScopeBasedProfiler<SimProfilerCategory> service)
        {
            this.mSimProfilerHooks = new ProfilerHooks(service);
            this.mSimProfiler = service;
        }

        void IUse<ScopeBasedProfiler<SimProfilerCategory>>.Unbind(
            ScopeBasedProfiler<SimProfilerCategory> service)
        {
            this.mSimProfilerHooks = null;
            this.mSimProfiler = null;
        }

        void IUse<ICoTaskRegistry>.Bind(ICoTaskRegistry service) => this.mCoTaskRegistry = service;

        void IUse<ICoTaskRegistry>.Unbind(ICoTaskRegistry service) => this.mCoTaskRegistry = null;

        void IUse<IAsynchronousEventSystem>.Bind(
            IAsynchronousEventSystem service)
        {
            this.mExternalEventSystem = service;
        }

        void IUse<IAsynchronousEventSystem>.Unbind(
            IAsynchronousEventSystem service)
        {
            this.mExternalEventSystem = null;
        }

        void IUse<PlayerSlotManager>.Bind(
            PlayerSlotManager service)
        {
            this.mPlayerSlotManager = service;
        }

        void IUse<PlayerSlotManager>.Unbind(
            PlayerSlotManager service)
        {
            this.mPlayerSlotManager = null;
        }

        void IUse<ISimulationMetrics>.Bind(ISimulationMetrics service)
        {
            this.mSimMetrics = service;
        }

        void IUse<ISimulationMetrics>.Unbind(ISimulationMetrics service)
        {
            this.mSimMetrics = null;
        }

        void IUse<ISimControllerMetrics>.Bind(ISimControllerMetrics service)
        {
            this.mControlMetrics = service;
        }

        void IUse<ISimControllerMetrics>.Unbind(
            ISimControllerMetrics service)
        {
            this.mControlMetrics = null;
        }

        void IUse<IUserActionMetrics>.Bind(IUserActionMetrics service)
        {
            this.mUAMetrics = service;
        }

        void IUse<IUserActionMetrics>.Unbind(IUserActionMetrics service)
        {
            this.mUAMetrics = null;
        }

        /// <summary>
        /// SetUp keeps a bound replay service and falls back to the simulation's own only when none
        /// was bound.
        /// </summary>
        void IUse<ReplayService>.Bind(ReplayService service)
        {
            this.mReplayService = service;
        }

        void IUse<ReplayService>.Unbind(ReplayService service)
        {
            this.mReplayService = null;
        }

        void IUse<IDebugMultiplayerInfoService>.Bind(IDebugMultiplayerInfoService service)
        {
            this.mDebugMPInfoService = service;
        }

        void IUse<IDebugMultiplayerInfoService>.Unbind(IDebugMultiplayerInfoService service)
        {
            this.mDebugMPInfoService = null;
        }

        /// <summary>
        /// Order matters: settings come before the simulation, the simulation before its history,
        /// router, validator and buffer, and the buffer before its local channel. The event system,
        /// profiler hooks and task registry must already be bound. The stopwatch starts before the
        /// thread that reads it.
        /// </summary>
        void ISetUp.SetUp()
        {
            this.mSessionSettings = SimulationBaseSettings.Create(this.mSession.GameSettings);
            this.mSession.IChiefNetworkMessageDispatcher.TransportExceptionEvent += new TransportExceptionHandler(this.OnReplicationException);
            this.mSession.PlayerLeft += this.OnPlayerLeft;
            this.mSim = new Sim.Simulation(this.mSession, this.mSessionSettings, this.mSimProfilerHooks, this.mCoTaskRegistry, this.SimWaitWatchdog);
            this.mHistory = this.mSim.ConsistencyRecordStore;
            mDebugMPInfoService = mSim.DebugMPInfoService;
            mDebugParticipantInfo = mDebugMPInfoService.RawData;
            // The host's replay service, when it gave one, is the one the session's replays go through.
            this.mReplayService = this.mReplayService ?? this.mSim.ReplayService;
            this.mCommandRouter = this.mSim.CommandRouter;
            this.mCommandValidator = this.mSim.CommandValidator;
            this.mCommandBuffer = this.mSim.CommandBuffer;
            this.mLocalBufferChannel = this.mCommandBuffer.RegisterChannel();
            this.mSession.IChiefNetworkMessageDispatcher.TransportExceptionEvent = this.mSession.IChiefNetworkMessageDispatcher.TransportExceptionEvent - new TransportExceptionHandler(this.OnReplicationException) + new TransportExceptionHandler(this.OnReplicationException);
            mExternalEventSystem.Subscribe<GameOverEvent>(new EventConsumer<GameOverEvent>(this.GameOverEventHandler));
            this.mTickStopwatch = System.Diagnostics.Stopwatch.StartNew();
            this.mTickThread = new Thread(Tick) { Name = kSimTickThreadName };
            this.mTickThread.Start();
            this.mLastTickResult = SimControllerResultType.OK;
            this.mLastTick = this.mTickStopwatch.ElapsedTicks;
            this.mIdleBegin = this.mLastTick;
        }

        /// <summary>
        /// Unsubscribes from game-over events and waits a bounded time for the tick thread. It then
        /// tears down and drops the simulation and detaches the session handlers added in SetUp.
        /// </summary>
        void ISetUp.TearDown()
        {
            this.mExternalEventSystem.Unsubscribe<GameOverEvent>(new EventConsumer<GameOverEvent>(this.GameOverEventHandler));
            this.mExternalEventSystem = null;
            // The tick thread reads the simulation until its loop ends, so it is joined first.
            this.mTickThread.Join(kTaskJoinMilliseconds);
            this.mSim.TearDown();
            this.mSim = null;
            this.mSession.IChiefNetworkMessageDispatcher.TransportExceptionEvent = this.mSession.IChiefNetworkMessageDispatcher.TransportExceptionEvent - new TransportExceptionHandler(this.OnReplicationException);
            this.mSession.PlayerLeft -= this.OnPlayerLeft;
        }
    }
    
    /// <summary>
    /// Holds the commanders' ranking and the delay for a pending game over. Activate always starts
    /// from a reset state.
    /// </summary>
    public sealed class GameOverRequest
    {
        public Collection<Entity<Sim>> CommanderRank = new Collection<Entity<Sim>>();
        public Real Delay;
        private bool mIsActive;
        public bool IsActive { get => this.mIsActive; private set => this.mIsActive = value; }

        public void Activate(Collection<Entity<Sim>> commanders, Real delay)
        {
            this.Reset();
            this.IsActive = true;
            for (int index = 0; index < commanders.Count; ++index)
                this.CommanderRank.Add(commanders[index]);
            // The delay is kept within 0 to 15. Example: 20 becomes 15, and -3 becomes 0.
            this.Delay = delay.Clamp(Real.Create(0L), Real.Create(15L));
        }

        public void Reset()
        {
            this.CommanderRank.Clear();
            this.Delay = (Real) 0L;
            this.IsActive = false;
        }
    }

    /// <summary>
    /// Maps each player slot to its commander entity and network player ID. The maps are built from
    /// a SlotCommandersInitializedEvent and swapped by SwapSlotEvent. Lookups scan the arrays and
    /// return -1 for no match, and the lookups fail until the initialization event has arrived.
    /// </summary>
    public class PlayerSlotManager : IUse<IEventSystem>
    {
        public Carbon.Network.NetworkPlayerID[] NetworkPlayerIDMap => this.mNetworkPlayerIDMap;
        public int LocalControlSlot => this.mLocalSlot;
        /// <summary>
        /// Indexes the control map by the local slot set during initialization.
        /// </summary>
        public Entity<Sim> LocalControlEntity => this.mControlMap[this.mLocalSlot];

        private IEventBroadcaster mEventSystem;
        private Entity<Sim>[] mControlMap;
        private NetworkPlayerID[] mNetworkPlayerIDMap;
        private int mLocalSlot;
        /// <summary>
        /// The value the slot lookups return when nothing matches.
        /// </summary>
        public const int kInvalidSlot = -1;

        private void OnSlotSwapEvent(
            SwapSlotEvent ev)
        {
            // An event naming a slot outside the map is ignored, and nothing is published.
            if (ev.OldSlot < 0 || ev.OldSlot >= this.mControlMap.Length || ev.NewSlot < 0 || ev.NewSlot >= this.mControlMap.Length)
                return;
            // Example: slot 0 holds A and slot 2 holds B. An event with old 0 and new 2 leaves B
            // in slot 0 and A in slot 2. After the exchange, newCommander sits in the old slot, so
            // a null one skips both per-slot announcements.
            Entity<Sim> newCommander = this.mControlMap[ev.NewSlot];
            this.mControlMap[ev.NewSlot] = this.mControlMap[ev.OldSlot];
            this.mControlMap[ev.OldSlot] = newCommander;
            if (this.mControlMap[ev.OldSlot] != null)
            {
                if (this.mControlMap[ev.OldSlot].EntityId < this.mControlMap[ev.NewSlot].EntityId)
                    this.mEventSystem.Publish(new LocalSlotChangedEvent(ev.OldSlot));
                this.mEventSystem.Publish(new PlayerControlEntityChangedEvent(ev.OldSlot, this.mControlMap[ev.OldSlot]));
            }
            if (newCommander != null)
            {
                if (newCommander.EntityId < this.mControlMap[ev.OldSlot].EntityId)
                    this.mEventSystem.Publish(new LocalSlotChangedEvent(ev.NewSlot));
                this.mEventSystem.Publish(new PlayerControlEntityChangedEvent(ev.NewSlot, this.mControlMap[ev.NewSlot]));
            }
            // Published for every in-range swap, including one where both slots were empty.
            this.mEventSystem.Publish(new SlotCommanderSwappedEvent(ev.OldSlot, ev.NewSlot, ev.HasVisualOnlyCommanders));
        }

        /// <summary>
        /// Each slot's commander and network player are kept at the slot's index.
        /// </summary>
        private void OnSlotCommandersInitialized(
          SlotCommandersInitializedEvent ev)
        {
            // The slot count is one more than the highest index. Example: indices 0, 1 and 3 give
            // four slots, and slot 2 stays empty.
            int slotCount = 0;
            foreach (var info in ev.SlotInitializedCommanders)
                slotCount = System.Math.Max(slotCount, info.SlotIndex + 1);
            this.mControlMap = new Entity<Sim>[slotCount];
            this.mNetworkPlayerIDMap = new NetworkPlayerID[slotCount];
            foreach (var info in ev.SlotInitializedCommanders)
            {
                this.mControlMap[info.SlotIndex] = info.CommanderEntity;
                this.mNetworkPlayerIDMap[info.SlotIndex] = info.ControllingPlayerID;
            }
            this.mLocalSlot = ev.LocalSlot;
            this.mEventSystem.Publish(new LocalSlotChangedEvent(this.mLocalSlot));
        }

        /// <summary>
        /// Returns the first slot whose network ID matches, or -1.
        /// </summary>
        public int GetPlayerSlotByNetworkID(NetworkPlayerID networkPlayerID)
        {
            for (int playerSlotByNetworkId = 0; playerSlotByNetworkId < this.mNetworkPlayerIDMap.Length; ++playerSlotByNetworkId)
            {
                if (this.mNetworkPlayerIDMap[playerSlotByNetworkId] == networkPlayerID)
                    return playerSlotByNetworkId;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first slot holding the entity, or -1.
        /// </summary>
        public int GetPlayerSlotByControlEntity(Entity<Sim> controlEntity)
        {
            for (int index = 0; index < this.mControlMap.Length; ++index)
            {
                if (this.mControlMap[index] == controlEntity)
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Returns null until the slots are initialized. A slot outside the array throws.
        /// </summary>
        public Entity<Sim> GetControlEntityByPlayerSlot(int slot)
        {
            if (this.mControlMap == null)
                return (Entity<Sim>) null;
            Log.Debug("Slot: " + slot);
            return this.mControlMap[slot];
        }

        /// <summary>
        /// Each loop checks its array for null, so the dump also works before initialization.
        /// </summary>
        public string Debug_EmitSelfState()
        {
            var builder = new StringBuilder().AppendLine($"Local slot {this.mLocalSlot}");
            for (int slot = 0; this.mControlMap != null && slot < this.mControlMap.Length; ++slot)
                builder.AppendLine($"Slot {slot}: {this.mControlMap[slot]}");
            for (int slot = 0; this.mNetworkPlayerIDMap != null && slot < this.mNetworkPlayerIDMap.Length; ++slot)
                builder.AppendLine($"Network slot {slot}: {this.mNetworkPlayerIDMap[slot]}");
            return builder.ToString();
        }

        public Entity<Sim> GetControlEntityByNetworkID(NetworkPlayerID networkID)
        {
            // An unknown ID yields slot -1, and indexing the array with it throws
            // IndexOutOfRangeException.
            return this.mControlMap[this.GetPlayerSlotByNetworkID(networkID)];
        }

        /// <summary>
        /// Keeps the system for publishing and subscribes the swap and initialization handlers.
        /// </summary>
        void IUse<Carbon.Core.Events.IEventSystem>.Bind(IEventSystem service)
        {
            this.mEventSystem = service;
            service.Subscribe<SwapSlotEvent>(new EventConsumer<SwapSlotEvent>(this.OnSlotSwapEvent));
            service.Subscribe<SlotCommandersInitializedEvent>(new EventConsumer<SlotCommandersInitializedEvent>(this.OnSlotCommandersInitialized));
        }

        void IUse<Carbon.Core.Events.IEventSystem>.Unbind(IEventSystem service)
        {
            // Unsubscribes with newly built delegates for the same handlers, then drops the event
            // system.
            service.Unsubscribe(new EventConsumer<SwapSlotEvent>(this.OnSlotSwapEvent));
            service.Unsubscribe(new EventConsumer<SlotCommandersInitializedEvent>(this.OnSlotCommandersInitialized));
            this.mEventSystem = null;
        }
    }
}
