/*
 * Acts as the command router when there are no remote peers. Each frame the local simulation
 * reaches becomes the acknowledged head, updates always allow advancing, and the buffering and
 * metrics hooks do nothing. Scheduled commands are stamped with the local commander. Delay
 * requests are clamped so that no frame earlier than the simulation head is returned.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.IO.Streams;
using Carbon.Network;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// The router of a session without peers: nothing is buffered from elsewhere, every frame the
    /// local simulation reached counts as acknowledged, and the simulation may always advance.
    /// </summary>
    internal sealed class LocalCommandRouter : ICommandRouter
    {
        private readonly Sim.Simulation mSimulation;
        /// <summary>
        /// This class never adds to either list, so callers see them empty unless they fill the
        /// returned instances themselves.
        /// </summary>
        private readonly List<PlayerFrameStatus> mPlayersWithMissingCommands = new List<PlayerFrameStatus>();
        private readonly List<NetworkPlayerID> mPlayersBeingSynchronizedForDrop = new List<NetworkPlayerID>();
        /// <summary>
        /// Set only by AdvanceHead and reset to frame zero by Shutdown; it is also what
        /// LowestAckedFrameNumber reports.
        /// </summary>
        private SimFrameNumber mHead;

        public LocalCommandRouter(Sim.Simulation simulation)
        {
            mSimulation = simulation;
        }

        public SimFrameNumber LowestAckedFrameNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mHead; }
        }

        public List<PlayerFrameStatus> PlayersWithMissingCommands
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mPlayersWithMissingCommands; }
        }

        public List<NetworkPlayerID> PlayersBeingSynchronizedForDrop
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mPlayersBeingSynchronizedForDrop; }
        }

        /// <summary>
        /// Returns the shared empty array on every call, so reading it allocates nothing.
        /// </summary>
        public PlayerFrameStatus[] FrameStatuses
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return System.Array.Empty<PlayerFrameStatus>(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            mHead = SimFrameNumber._0;
        }

        /// <summary>
        /// Only the frame is recorded; the checksum plays no part here because there are no peers
        /// to compare against.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AdvanceHead(SimFrameNumber headFrame, int simChecksum)
        {
            mHead = headFrame;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommandRouterUpdateStatus UpdateState()
        {
            return CommandRouterUpdateStatus.AbleToAdvance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DistributeBufferedCommands(SimFrameNumber toFrame)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateParticipantInfo(Dictionary<string, DebugMultiplayerParticipantInfo> participantInfo)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMetrics(ISimControllerMetrics metrics)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetBufferedCommands(Collection<BinaryStreamReader> bufferedCommands)
        {
        }

        /// <summary>
        /// Clamps the requested frame to the current simulation head. For example, a head of 120
        /// and a target of 100 give 120, while a target of 130 gives 130.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber DetermineDelay(uint targetFrame)
        {
            SimFrameNumber target = SimFrameNumber.FromAbsolute(targetFrame);
            return target < mSimulation.SimHead ? mSimulation.SimHead : target;
        }

        /// <summary>
        /// A command the controller issues itself belongs to the local commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimCommandBase ScheduleCommand(SimCommandBase command)
        {
            // The same instance is returned after being stamped, so callers keep using the object
            // they passed in.
            command.Initialize(mSimulation.LocalCommander);
            return command;
        }
    }
}
