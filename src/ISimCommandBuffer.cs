using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.UID;
using Carbon.Simulation.Commands;
using System;
using System.Collections.Generic;

namespace Carbon.Simulation
{
    /// <summary>
    /// Ring buffer of command frames, divided into channels that are each reserved by one writer.
    /// </summary>
    internal interface ISimCommandBuffer : IHasID
    {
        /// <summary>
        /// Returned when a channel cannot be reserved; compare against this value before using a
        /// channel ID.
        /// </summary>
        ID<ISimCommandBuffer> InvalidChannelID { get; }
        int MaxFrameSizeBytes { get; }
        /// <summary>
        /// Upper bound on how many frames can be held at once; the write horizon cannot run more
        /// than this ahead of the read head.
        /// </summary>
        int MaxBufferedFrames { get; }

        /// <summary>
        /// Furthest frame that can currently be written to; frames after it are not yet open.
        /// </summary>
        SimFrameNumber WriteHorizon { get; }
        /// <summary>
        /// Next frame to be read out to the simulation.
        /// </summary>
        SimFrameNumber ReadHead { get; }

        bool CanAdvanceTail { get; }
        bool CanAdvanceHead { get; }

        /// <summary>
        /// allowInsertions controls whether the channel accepts frames streamed in at an arbitrary
        /// frame number.
        /// </summary>
        ID<ISimCommandBuffer> ReserveCommandChannel(bool allowInsertions);
        bool ReleaseCommandChannel(ID<ISimCommandBuffer> channelID);

        /// <summary>
        /// Returns false if the write fails, for example when the frame would exceed
        /// MaxFrameSizeBytes.
        /// </summary>
        bool AddToLatestCommandFrame(ID<ISimCommandBuffer> channelId, IBinaryStreamSerializable serializable);
        bool StreamOutCommandFrame(ID<ISimCommandBuffer> channelId, SimFrameNumber atFrame, BinaryStreamWriter writer);
        bool StreamInCommandFrameAt(ID<ISimCommandBuffer> channelId, SimFrameNumber atFrame, BinaryStreamReader reader);

        /// <summary>
        /// Returns the horizon that actually results, which may differ from the frame requested.
        /// </summary>
        SimFrameNumber AdvanceWriteHorizon(SimFrameNumber nextWritableFrame);
        /// <summary>
        /// Last frame up to which every channel holds data with no gaps; reading past it would skip
        /// commands.
        /// </summary>
        SimFrameNumber QueryContiguity();
        /// <summary>
        /// Adds the frame numbers that break this channel's contiguity to the supplied collection.
        /// </summary>
        SimFrameNumber QueryChannelContiguity(ID<ISimCommandBuffer> channelId, ICollection<SimFrameNumber> discontiguousFrames);

        /// <summary>
        /// Takes the head frame's commands, frees that frame and moves the read head forward.
        /// </summary>
        void ReleaseCommandFrameAndAdvance(Collection<BinaryStreamReader> commands);
        /// <summary>
        /// Throws away this channel's data from fromFrame onward.
        /// </summary>
        void FlushCommandChannel(ID<ISimCommandBuffer> channelId, SimFrameNumber fromFrame);
        void FlushLeastRecentTo(SimFrameNumber toFrame);

        /// <summary>
        /// The command objects the local player schedules: a channel per writer, commands wait
        /// until the frame they are scheduled for is consumed.
        /// </summary>
        ID<ISimCommandBuffer> RegisterChannel();
        void Enqueue(SimCommandBase command, ID<ISimCommandBuffer> channelId);
        /// <summary>
        /// Blocks until a command is enqueued or the timeout passes; 0 polls, -1 waits without limit.
        /// </summary>
        void Wait(int milliseconds);
        /// <summary>
        /// Drops every waiting command.
        /// </summary>
        void Drain();
        /// <summary>
        /// Takes every command due on the frame, at most maxCommands of them unless it is 0.
        /// </summary>
        void ConsumeCommandsForFrame(SimFrameNumber frame, ref Span<SimCommandBase> commands, int maxCommands);
        /// <summary>
        /// How many commands the last ConsumeCommandsForFrame took from the local channels.
        /// </summary>
        int LocalBufferCommandCount { get; }
        void SortCommandsForTick(ref Span<SimCommandBase> commands, List<SimCommandBase> sorter);
        Span<SimCommandBase> DeserializeCommandPacket(BinaryStreamReader reader);
        string Debug_EmitSelfState();
    }
}
