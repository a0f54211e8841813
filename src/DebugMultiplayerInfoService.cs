using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Keeps the participants' diagnostics and the stall count per peer for the debug display.
    /// </summary>
    public sealed class DebugMultiplayerInfoService : IDebugMultiplayerInfoService
    {
        /// <summary>
        /// The local player takes part in every session, so its entry is there from the start; the
        /// controller's interactive advance updates it before it writes it anew.
        /// </summary>
        private Dictionary<string, DebugMultiplayerParticipantInfo> mRawData = new Dictionary<string, DebugMultiplayerParticipantInfo>
        {
            ["Local Player"] = new DebugMultiplayerParticipantInfo()
        };
        private readonly Dictionary<string, int> mStallCounters = new Dictionary<string, int>();

        public Dictionary<string, DebugMultiplayerParticipantInfo> RawData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRawData; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDebugMultiplayerParticipationInfo(Dictionary<string, DebugMultiplayerParticipantInfo> participationInfo)
        {
            mRawData = participationInfo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IncrementStallCounter(string responsiblePeer)
        {
            mStallCounters.TryGetValue(responsiblePeer, out int count);
            mStallCounters[responsiblePeer] = count + 1;
        }
    }
}
