using System.Collections.Generic;

namespace Carbon.Simulation
{
    /// <summary>
    /// Collects multiplayer diagnostics for display.
    /// </summary>
    public interface IDebugMultiplayerInfoService
    {
        /// <summary>
        /// Diagnostics per participant, keyed by name; the controller writes its own under "Local Player".
        /// </summary>
        Dictionary<string, DebugMultiplayerParticipantInfo> RawData { get; }

        void SetDebugMultiplayerParticipationInfo(Dictionary<string, DebugMultiplayerParticipantInfo> participationInfo);
        /// <summary>
        /// Counts a stall against the peer that caused it, keyed by name.
        /// </summary>
        void IncrementStallCounter(string responsiblePeer);
    }
}
