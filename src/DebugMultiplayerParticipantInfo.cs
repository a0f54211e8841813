using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// Per-peer debug snapshot of a multiplayer participant, listed by frame numbers.
    /// </summary>
    public class DebugMultiplayerParticipantInfo
    {
        public enum ParticipantStatus
        {
            Active,
            Observing,
            Dropping,
            Disconnected
        }

        public ParticipantStatus CurrentStatus;

        /// <summary>
        /// Frame on which the peer was eliminated, which is recorded apart from when it dropped.
        /// </summary>
        public SimFrameNumber EliminatedOnSimFrame;
        public SimFrameNumber DroppedOnSimFrame;

        public SimFrameNumber LastKnownSimFrame;
        /// <summary>
        /// Latest frame up to which this peer's commands arrived with no gaps.
        /// </summary>
        public SimFrameNumber LastKnownContiguityHorizon;

        /// <summary>
        /// Free-text lines the controller shows for the peer: its network state and latest activity.
        /// </summary>
        public string Network;
        public string Latest;
        public uint Frame;
        public uint Backlog;
        public int Count;
    }
}
