using Carbon.Core.IO.Streams;

namespace Carbon.Simulation.Commands
{
    /// <summary>
    /// Command kinds the controller tells apart by type only: the multiplayer start, a targeted
    /// pause request, a host hand-over and a developer cheat. The concrete commands derive from them.
    /// </summary>
    public abstract class SimCommandStart : SimCommandBase
    {
    }

    public abstract class CMDRequestPauseTargeted : SimCommandBase
    {
    }

    public abstract class CMDAcceptHost : SimCommandBase
    {
    }

    /// <summary>
    /// A stop order; the validator lets it pass always.
    /// </summary>
    public abstract class StopCommand : SimCommandBase
    {
    }

    /// <summary>
    /// Runs only while DevOptions.DebugCheatsEnabled is set.
    /// </summary>
    public abstract class CMDDev0 : SimCommandBase
    {
    }

    /// <summary>
    /// In a replication session a frame holding such a command is executed locally without being
    /// sent to the peers.
    /// </summary>
    public abstract class LocalOnlyConsistentCommand : SimCommandBase
    {
    }

    /// <summary>
    /// Carries a packet of commands that replace pending ones; the controller drains FinalCommands
    /// after the frame has run.
    /// </summary>
    public abstract class RetargetPendingCommand : SimCommandBase
    {
        public BinaryStreamReader FinalCommands;

        public override bool IsRetarget() => true;
    }

    /// <summary>
    /// First byte of a retarget packet: who serialized the commands that follow.
    /// </summary>
    public enum SimCommandSource : byte
    {
        Sim,
        Session
    }
}
