using Carbon.Core;
using Carbon.Core.IO.Streams;
using Carbon.Network;
using Carbon.Simulation.Commands;
using System.Collections.Generic;
using System.IO;

namespace Carbon.Simulation
{
    /// <summary>
    /// Named, nested trace of values for a single frame, kept so two peers' simulations can be
    /// compared when they diverge.
    /// </summary>
    public interface IConsistencyRecord
    {
        /// <summary>
        /// Each BeginSection must be matched by an EndSection with the same name, so the nesting
        /// stays balanced.
        /// </summary>
        void BeginSection(Name sectionName);
        void EndSection(Name sectionName);
        /// <summary>
        /// Values are added in call order; the order must be the same on every peer or their
        /// records will not match.
        /// </summary>
        void AddElement(Name name, int value);

        /// <summary>
        /// Used when we need to add a step to the process, but otherwise take no action.
        /// For example, a null implementation of an interface.
        /// </summary>
        /// <param name="name">Name of this NoOp action.</param>
        void NoOp(Name name);
    }
    
    /// <summary>
    /// Keeps a history of frame records that can be written out as text.
    /// </summary>
    public interface IConsistencyRecordStore
    {
        void StartRecording();
        void StopRecording();

        /// <summary>
        /// Opens the record for one frame; pass it to EndFrameRecord together with that frame's
        /// checksum.
        /// </summary>
        IConsistencyRecord BeginFrameRecord(SimFrameNumber frameNumber);
        void EndFrameRecord(IConsistencyRecord record, Checksum checksum);

        void SerializeHistory(TextWriter textWriter);
        /// <summary>
        /// Writes only the frames from from to to.
        /// </summary>
        void SerializeHistoryRange(TextWriter textWriter, SimFrameNumber from, SimFrameNumber to);

        /// <summary>
        /// The frame history the controller keeps beside the records: which frames of commands
        /// arrived from the local player and from each peer, and a log of the commands.
        /// </summary>
        bool Closed { get; }
        int Length { get; }
        SimFrameNumber LatestPushedFrame { get; }
        void PushMulti(SimFrameNumber toFrame);
        void PushFrame(SimFrameNumber frame, NetworkPlayerID player);
        SimFrameNumber NextContiguousFrameFrom(SimFrameNumber from);
        SimFrameNumber GetLatestContiguousFromPlayer(NetworkPlayerID player);
        SimFrameNumber GetLatestContiguousFromFrom(SimFrameNumber from, ref bool hasContiguity);
        IEnumerable<SimFrameNumber> GetRecordedFrames();
        void SetInitialPlayerCount(int playerCount);
        void InitializeReplayStream();
        void LogLocalCommand(SimCommandBase command, SimFrameNumber frame);
        void LogRemoteCommand(SimCommandBase command);
        void LogRemoteCommands(NetworkPlayerID player, SimFrameNumber frame, int packetSize, BinaryStreamReader reader);
        void LogCommandExecuted(SimCommandBase command, SimFrameNumber frame, ReplayMode context);
        string Debug_EmitSelfState();
    }
}
