using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Gives the commands recorded for a frame of a replay; jump is the number of frames the
    /// playback advances at once.
    /// </summary>
    public interface IReplayCommandGen
    {
        void GetCommandsForFrame(uint frame, int jump, List<SimCommandBase> commands);
    }

    /// <summary>
    /// Gives the checksum recorded for a frame of a replay, when there is one.
    /// </summary>
    public interface IReplayChecksumProvider
    {
        bool TryGetChecksumForFrame(uint frame, out Checksum checksum);
    }

    /// <summary>
    /// The playback side the controller drives: while a command generator is set the replay runs,
    /// frame by frame from BeginningFrame to EndingFrame, and its recording can be closed.
    /// </summary>
    public sealed partial class ReplayService
    {
        private int mNextFrameJump = 1;
        private uint mFramesPlayed;

        public IReplayCommandGen CurrentCommandGenerator { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public IReplayChecksumProvider CurrentChecksumProvider { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public uint BeginningFrame { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public uint EndingFrame { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// In play-along mode the commands the local player schedules during playback are dropped.
        /// </summary>
        public bool PlayAlongMode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Frames played per step; never below 1.
        /// </summary>
        public int NextFrameJump
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mNextFrameJump; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mNextFrameJump = value < 1 ? 1 : value; }
        }

        public bool Running
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return CurrentCommandGenerator != null; }
        }

        /// <summary>
        /// A replay is being played back or recorded.
        /// </summary>
        public bool IsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Running || IsRecording; }
        }

        /// <summary>
        /// A replay is being recorded.
        /// </summary>
        public bool IsRecording
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mSimReplay != null && mSimReplay.IsWriting; }
        }

        public ReplayMode ExecutionContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Running ? ReplayMode.ReplayingGame : mReplayMode; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TickReplayLogic()
        {
            mFramesPlayed += (uint)mNextFrameJump;
        }

        /// <summary>
        /// Playback ends once the last recorded frame has been played.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TickFinalize()
        {
            if (Running && BeginningFrame + mFramesPlayed >= EndingFrame)
            {
                Stop();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            CurrentCommandGenerator = null;
            CurrentChecksumProvider = null;
            mFramesPlayed = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseReplayRecording()
        {
            if (IsRecording)
            {
                mSimReplay.EndWrite();
            }
        }

        /// <summary>
        /// On a crash the playback stops and what was recorded so far is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EmergencyStop()
        {
            Stop();
            CloseReplayRecording();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetStatus()
        {
            return $"Mode {mReplayMode}, running {Running}, frames {BeginningFrame}..{EndingFrame}, played {mFramesPlayed}, jump {mNextFrameJump}, recording {IsRecording}";
        }
    }
}
