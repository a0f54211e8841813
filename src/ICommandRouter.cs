using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.IO.Streams;
using Carbon.Network;
using Carbon.Simulation.Commands;
using System.Collections.Generic;

namespace Carbon.Simulation
{
    /// <summary>
    /// Moves network command frames between peers and decides whether the simulation may advance.
    /// </summary>
    internal interface ICommandRouter
    {
        /// <summary>
        /// The lowest frame acknowledged by all peers; frames at or below it are known to have been
        /// received everywhere.
        /// </summary>
        SimFrameNumber LowestAckedFrameNumber { get; }

        List<PlayerFrameStatus> PlayersWithMissingCommands { get; }
        List<NetworkPlayerID> PlayersBeingSynchronizedForDrop { get; }
        PlayerFrameStatus[] FrameStatuses { get; }

        void Shutdown();
        /// <summary>
        /// The checksum is passed in alongside the frame so peers can detect a divergence as the
        /// head advances.
        /// </summary>
        void AdvanceHead(SimFrameNumber headFrame, int simChecksum);
        CommandRouterUpdateStatus UpdateState();
        /// <summary>
        /// Hands buffered commands to the simulation for every frame up to toFrame.
        /// </summary>
        void DistributeBufferedCommands(SimFrameNumber toFrame);
        void UpdateParticipantInfo(Dictionary<string, DebugMultiplayerParticipantInfo> participantInfo);
        void UpdateMetrics(ISimControllerMetrics metrics);
        /// <summary>
        /// Appends readers to the supplied collection, one for each buffered command.
        /// </summary>
        void GetBufferedCommands(Collection<BinaryStreamReader> bufferedCommands);

        /// <summary>
        /// The frame a command asked for targetFrame runs on: never before the next frame the
        /// simulation runs.
        /// </summary>
        SimFrameNumber DetermineDelay(uint targetFrame);
        /// <summary>
        /// Readies a command the controller issues itself; the caller stamps and enqueues it.
        /// </summary>
        SimCommandBase ScheduleCommand(SimCommandBase command);
    }
}
