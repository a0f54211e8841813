using System.Collections.Generic;

namespace Carbon.Simulation
{
    /// <summary>
    /// Collects multiplayer diagnostics for display.
    /// </summary>
    public interface IDebugMultiplayerInfoService
    {
        void SetDebugMultiplayerParticipationInfo(Dictionary<string, DebugMultiplayerParticipantInfo> participationInfo);
        /// <summary>
        /// Counts a stall against the peer that caused it, keyed by name.
        /// </summary>
        void IncrementStallCounter(string responsiblePeer);
    }
}
