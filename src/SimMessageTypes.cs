using Carbon.Network;

namespace Carbon.Simulation
{
    /// <summary>
    /// The network message types of the simulation; each value is distinct from the engine's own
    /// message types, so a received message finds its constructor by type alone.
    /// </summary>
    public static class SimMessageTypes
    {
        public static readonly MessageType SimCommandsMessage = new MessageType(100);
        public static readonly MessageType SimCommandFramesMessage = new MessageType(101);
        public static readonly MessageType SimCommandFramesConsolidatedMessage = new MessageType(102);
        public static readonly MessageType SimChecksumMessage = new MessageType(103);
        public static readonly MessageType SimDesyncDetectedMessage = new MessageType(104);
        public static readonly MessageType SimPlayerDropMessage = new MessageType(105);
        public static readonly MessageType SimRequestResendCommandsMessage = new MessageType(106);
        public static readonly MessageType SessionGameMessageSim = new MessageType(107);
    }
}
