using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Carbon.Core;
using Carbon.Core.IO.Streams;
using Carbon.Network;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// The frame history: which frames the local player and each peer have pushed. A frame is
    /// complete, for the frame horizon, once the local player has pushed it; a peer sends a frame
    /// only as it simulates it, so its input is awaited frame by frame in the advance (through the
    /// session) rather than ahead of it. The command log keeps the last kMaxLoggedCommands lines for
    /// the desync dump.
    /// </summary>
    internal sealed partial class ConsistencyRecordStore<TRecord, TRecordBuilder>
    {
        private const int kMaxLoggedCommands = 256;

        private readonly SortedSet<uint> mLocalFrames = new SortedSet<uint>();
        private readonly Dictionary<NetworkPlayerID, SortedSet<uint>> mPeerFrames = new Dictionary<NetworkPlayerID, SortedSet<uint>>();
        private readonly Queue<string> mCommandLog = new Queue<string>();
        private SimFrameNumber mLatestPushedFrame;
        private int mInitialPlayerCount;

        public bool Closed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRecordPool == null; }
        }

        public int Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mActiveRecords.Count; }
        }

        public SimFrameNumber LatestPushedFrame
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mLatestPushedFrame; }
        }

        /// <summary>
        /// The local player has sent every frame up to toFrame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushMulti(SimFrameNumber toFrame)
        {
            for (uint frame = mLatestPushedFrame.Absolute + 1; frame <= toFrame.Absolute; ++frame)
            {
                mLocalFrames.Add(frame);
            }
            if (toFrame > mLatestPushedFrame)
            {
                mLatestPushedFrame = toFrame;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushFrame(SimFrameNumber frame, NetworkPlayerID player)
        {
            if (!mPeerFrames.TryGetValue(player, out SortedSet<uint> frames))
            {
                frames = new SortedSet<uint>();
                mPeerFrames.Add(player, frames);
            }
            frames.Add(frame.Absolute);
        }

        /// <summary>
        /// The last frame, from the given one on, up to which every frame is complete.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber NextContiguousFrameFrom(SimFrameNumber from)
        {
            uint frame = from.Absolute;
            while (IsFrameComplete(frame + 1))
            {
                ++frame;
            }
            return SimFrameNumber.FromAbsolute(frame);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber GetLatestContiguousFromPlayer(NetworkPlayerID player)
        {
            if (!mPeerFrames.TryGetValue(player, out SortedSet<uint> frames))
            {
                return SimFrameNumber._0;
            }
            uint frame = 0;
            while (frames.Contains(frame + 1))
            {
                ++frame;
            }
            return SimFrameNumber.FromAbsolute(frame);
        }

        /// <summary>
        /// hasContiguity is cleared when frames past the returned one are already known, that is
        /// when a frame is missing in between.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber GetLatestContiguousFromFrom(SimFrameNumber from, ref bool hasContiguity)
        {
            SimFrameNumber contiguousTo = NextContiguousFrameFrom(from);
            foreach (SortedSet<uint> frames in mPeerFrames.Values)
            {
                if (frames.Count > 0 && frames.Max > contiguousTo.Absolute)
                {
                    hasContiguity = false;
                }
            }
            return contiguousTo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<SimFrameNumber> GetRecordedFrames()
        {
            var frames = new SortedSet<uint>(mLocalFrames);
            foreach (SortedSet<uint> peerFrames in mPeerFrames.Values)
            {
                frames.UnionWith(peerFrames);
            }
            foreach (uint frame in frames)
            {
                yield return SimFrameNumber.FromAbsolute(frame);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetInitialPlayerCount(int playerCount)
        {
            mInitialPlayerCount = playerCount;
        }

        /// <summary>
        /// A replay starts its history afresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeReplayStream()
        {
            mLocalFrames.Clear();
            mPeerFrames.Clear();
            mCommandLog.Clear();
            mLatestPushedFrame = SimFrameNumber._0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogLocalCommand(SimCommandBase command, SimFrameNumber frame)
        {
            AddLogLine($"local {command} for {frame}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogRemoteCommand(SimCommandBase command)
        {
            AddLogLine($"sent {command} for {command.Frame}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogRemoteCommands(NetworkPlayerID player, SimFrameNumber frame, int packetSize, BinaryStreamReader reader)
        {
            AddLogLine($"received {packetSize} bytes from {player} for {frame}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogCommandExecuted(SimCommandBase command, SimFrameNumber frame, ReplayMode context)
        {
            AddLogLine($"executed {command} on {frame} ({context})");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Debug_EmitSelfState()
        {
            var builder = new StringBuilder();
            builder.AppendLine($"Records {mActiveRecords.Count}, latest pushed {mLatestPushedFrame}, initial players {mInitialPlayerCount}, peers {mPeerFrames.Count}");
            foreach (string line in mCommandLog)
            {
                builder.AppendLine(line);
            }
            return builder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsFrameComplete(uint frame)
        {
            return mLocalFrames.Contains(frame);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddLogLine(string line)
        {
            if (mCommandLog.Count == kMaxLoggedCommands)
            {
                mCommandLog.Dequeue();
            }
            mCommandLog.Enqueue(line);
        }
    }
}
