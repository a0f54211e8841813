/*
 * Buffers serialized simulation commands per frame across up to 32 command channels. Each channel
 * is a ring of command frames indexed by frame number modulo the buffered frame count. Channels
 * are handed out from a stack of free indices and tracked in two bitmasks, one for insertion
 * channels and one for append-only channels. Writers move the shared write horizon with
 * AdvanceWriteHorizon and fill frames by adding commands or streaming whole frames in; the reader
 * collects the next frame's commands with ReleaseCommandFrameAndAdvance, and FlushLeastRecentTo
 * moves the buffer head past consumed frames. A second class rejects blacklisted command types and
 * otherwise defers to each command's own presentation-side check through services bound at
 * runtime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Assertions;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Threading;
using Carbon.Simulation.Commands;
using CrcCalculator = Carbon.Core.CRC;

namespace Carbon.Simulation
{
    /// <summary>
    /// Simulation infrastructure for storing and transmitting simulation commands, mainly in the form of a conceptually
    /// lockstep command stream buffer.
    ///
    /// Internally our implementation is little more than a set of time-synchronized, fixed-length circular byte buffers
    /// (deemed command channels), with each buffer slot containing serialized command frames.
    ///
    /// Command streams defined across channels / buffers are buffered ahead and indexed by frame numbers, i.e every frame
    /// a command takes place on has its own command frame that certain channels write to and the simulation reads from.
    /// Due to the fact that command frames are a direct one-to-one mapping to simulation frames, we strongly recommend
    /// matching the command buffer's buffered frame length with a multiple of the user simulation's stepping length,
    /// otherwise frame nudging is applied every time a new simulation frame steps past the command buffer's head and
    /// invalidates command frames.
    /// </summary>
    internal partial class SimCommandBuffer : ISimCommandBuffer, IHasID
    {
        #region Constructors
        /// <summary>
        /// Command channels are not allocated here; only the free-index stack and the pool are set
        /// up, and each channel's frame ring is built when it is reserved.
        /// </summary>
        public SimCommandBuffer(int framesToBuffer, int maxCommandChannels, int maxCommandSizePerFrame)
        {
            // The frame count can be at most 64, the number of frames the buffer is laid out for.
            Assert.True(framesToBuffer <= kMaxSupportedFrameCount);
            // Rounds framesToBuffer up to a multiple of 32 and requires the result to be exactly
            // 64, so only counts from 33 to 64 pass. For example, 48 gives 32 * (1 + 1) = 64 and
            // passes, while 30 gives 32 * (0 + 1) = 32 and fails.
            Assert.True(
                (sizeof(uint) * 8) * (framesToBuffer / (sizeof(uint) * 8)
                                     + (framesToBuffer % (sizeof(uint) * 8) == 0 ? 0 : 1)) == kMaxSupportedFrameCount
            );
            Assert.True(maxCommandChannels <= kMaxSupportedCommandChannels);
            // Same rounding for channels: it must come out at exactly 32, so only 1 to 32 channels
            // pass, and 0 rounds to 0 and fails. This keeps every channel index inside the 32-bit
            // channel masks.
            Assert.True(
                (sizeof(uint) * 8) * (maxCommandChannels / (sizeof(uint) * 8)
                                     + (maxCommandChannels % (sizeof(uint) * 8) == 0 ? 0 : 1)) == kMaxSupportedCommandChannels
            );

            // This value is passed to every SimCommandFrame as its maximum entry count.
            // MaxFrameSizeBytes also reports it.
            mCommandsPerFrame = maxCommandSizePerFrame;
            mFrameRange = framesToBuffer;
            // The slot array is indexed by channel index, and a slot is null while that index is
            // free.
            mCommandChannels = new SimCommandChannel[maxCommandChannels];
            // Pooled channels are reused across reservations. ReleaseCommandChannel nulls their
            // frame ring, so ReserveCommandChannel checks FrameStream and rebuilds the ring when
            // it is missing.
            mCommandChannelPool = new ObjectPool<SimCommandChannel>(() => new SimCommandChannel());
            // Indices 0 to n-1 are pushed in order, so Pop hands out the highest index first. With
            // 4 channels, the first reservation gets index 3.
            mAvailableCommandChannelIndices = new Stack<int>(maxCommandChannels);
            for (var i = 0 ; i < maxCommandChannels; ++i)
            {
                mAvailableCommandChannelIndices.Push(i);
            }
            /* allocation of the command channels is deferred until requested */
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resets the head, tail and read head to frame 0. A zero tail is the "not primed" marker:
        /// AdvanceWriteHorizon treats it as the cue to pin the head, and QueryContiguity and
        /// ReleaseCommandFrameAndAdvance assert against it.
        /// </summary>
        public void PrimeBuffer()
        {
            mFifoHead = new SimFrameNumber(0);
            mFifoTail = new SimFrameNumber(0);
            mReadHead = new SimFrameNumber(0);
        }
        
        /// <summary>
        /// The lock covers only the index stack and the masks. Frame allocation and initialization
        /// run outside it, and the channel's mask bit is set last, so loops over the masks see the
        /// channel only once its slot is filled. Throws SimCommandBufferException when every index
        /// is taken.
        /// </summary>
        public ID<ISimCommandBuffer> ReserveCommandChannel(bool allowInsertions)
        {
            int commandChannelIndex;
            lock (mLock)
            {
                if (mAvailableCommandChannelIndices.Count == 0)
                {
                    throw new SimCommandBufferException("No more command channels available for reservation.");
                }
                
                commandChannelIndex = mAvailableCommandChannelIndices.Pop();
                // Checks only the mask matching the requested kind, that is the insertion mask
                // when allowInsertions is true and the append-only mask otherwise.
                Assert.AreEqual(
                    0u,
                    ((allowInsertions ? mInsertOnlyChannelsView : mAppendOnlyChannelsView) >> commandChannelIndex) & 0b1u,
                    "This command channel is already in a reserved state."
                );
            }

            var commandChannel = mCommandChannelPool.Obtain();
            if (commandChannel.FrameStream == null)
            {
                AllocateCommandChannel(commandChannel, mFrameRange, mCommandsPerFrame);
            }
            // Called on every reservation because a pooled channel still carries its previous
            // index, mode and frame numbers.
            InitializeCommandChannel(commandChannel, commandChannelIndex, allowInsertions);
            mCommandChannels[commandChannelIndex] = commandChannel;

            lock (mLock)
            {
                // Insertion channels may receive commands through AddToLatestCommandFrame.
                // Append-only channels are the only ones ReleaseCommandFrameAndAdvance and
                // FlushLeastRecentTo walk.
                if (allowInsertions)
                {
                    mInsertOnlyChannelsView |= 0b1u << commandChannelIndex;
                }
                else
                {
                    mAppendOnlyChannelsView |= 0b1u << commandChannelIndex;
                }
            }

            // The returned ID wraps the raw channel index, which every other method casts back to
            // index mCommandChannels.
            return new ID<ISimCommandBuffer>(commandChannelIndex);
        }

        /// <summary>
        /// Asserts that the channel is reserved in either mask, then clears both bits, empties the
        /// slot and returns the index to the stack under the lock. The frames are unsealed and the
        /// channel goes back to the pool outside the lock. The method returns true whenever it
        /// returns.
        /// </summary>
        public bool ReleaseCommandChannel(ID<ISimCommandBuffer> channelID)
        {
            var commandChannelIndex = (int)channelID;
            
            Assert.True(
                ValidateChannel(commandChannelIndex, mInsertOnlyChannelsView | mAppendOnlyChannelsView),
                "CommandChannelView metadata does not reflect the reservation state of the requested command channel."
            );
            var commandChannel = mCommandChannels[commandChannelIndex];
            lock (mLock)
            {
                mInsertOnlyChannelsView &= ~(0b1u << commandChannelIndex);
                mAppendOnlyChannelsView &= ~(0b1u << commandChannelIndex);
                mCommandChannels[commandChannelIndex] = null;
                mAvailableCommandChannelIndices.Push(commandChannelIndex);
            }
            ClearCommandChannel(commandChannel);
            mCommandChannelPool.Release(commandChannel);

            return true;
        }
        
        bool ISimCommandBuffer.AddToLatestCommandFrame(ID<ISimCommandBuffer> channelId,
            IBinaryStreamSerializable serializable)
        {
            // The channel ID is used as an array index without a range or reservation check.
            var channel = mCommandChannels[(int)channelId];
            Assert.True(channel.AllowsInsertion);

            // The command goes into the ring slot of the channel's LastFrame. That frame number is
            // set by AdvanceWriteHorizon or StreamInCommandFrameAt, so one of them has to run
            // first to pick the frame being filled.
            return channel.FrameStream[NormalizeIndex(channel.LastFrame)].AddFrameDatum(serializable);
        }

        SimFrameNumber ISimCommandBuffer.AdvanceWriteHorizon(SimFrameNumber nextWritableFrame)
        {
            // Ring slot for the new frame. With 64 buffered frames, frame 70 maps to slot 6, the
            // slot that held frame 6.
            var toWriteAt = NormalizeIndex(nextWritableFrame);
            // The new frame must lie outside the current head-to-tail window, unless the buffer
            // has just been primed (tail is 0).
            Assert.True(
                nextWritableFrame < mFifoHead || nextWritableFrame > mFifoTail || mFifoTail == new SimFrameNumber(0), 
                $"{nextWritableFrame} to advance to is outside command buffer's read/write window ({mFifoHead}, {mFifoTail})!"
            );
            // Every reserved channel moves to the same frame. Each channel's LastFrame must
            // strictly increase, so a frame number cannot be reused.
            foreach (var i in mInsertOnlyChannelsView.EnumerateSetBits())
            {
                var channel = mCommandChannels[i];
                Assert.True(nextWritableFrame > channel.LastFrame,
                    $"Can not advance command horizon on {channel.ChannelIndex}. Write head has not caught up to last command frame yet!");
                channel.LastFrame = new SimFrameNumber(nextWritableFrame);
                // Insertion channels must also stay ahead of the read head, because frames at or
                // before it have already been handed to the simulation.
                Assert.True(channel.LastFrame > mReadHead,
                    "Invalid command buffer operation, overwriting live command frames!");
                // The slot being reused must be unsealed, meaning the frame that occupied it one
                // full ring earlier has already been flushed.
                Assert.False(channel.FrameStream[toWriteAt].Sealed, "");
            }
            foreach (var i in mAppendOnlyChannelsView.EnumerateSetBits())
            {
                var channel = mCommandChannels[i];
                Assert.True(nextWritableFrame > channel.LastFrame,
                    $"Can not advance command horizon on {channel.ChannelIndex}. Write head has not caught up to last command frame yet!");
                channel.LastFrame = new SimFrameNumber(nextWritableFrame);
                Assert.False(channel.FrameStream[toWriteAt].Sealed);
            }
            
            /* mFifoHead isn't necessarily pinned to a writable portion of the buffer when (re-)priming, so init here */
            if (mFifoTail == new SimFrameNumber(0))
            {
                mFifoHead = new SimFrameNumber(nextWritableFrame);
            }
            // The tail always moves to the requested frame, and that new tail is what the caller
            // gets back.
            mFifoTail = new SimFrameNumber(nextWritableFrame);
            
            return mFifoTail;
        }
        
        /// <summary>
        /// Starts from the tail and lets each reserved channel narrow the result by clamping it
        /// between the head and that channel's LastFrame. With no channels reserved, the tail
        /// itself comes back.
        /// </summary>
        SimFrameNumber ISimCommandBuffer.QueryContiguity()
        {
            Assert.False(mFifoTail == new SimFrameNumber(0), $"{nameof(ISimCommandBuffer.QueryContiguity)}: Buffer is not primed");
            
            var contiguousUpTo = new SimFrameNumber(mFifoTail);
            
            foreach (var i in mInsertOnlyChannelsView.EnumerateSetBits())
            {
                var channel = mCommandChannels[i];
                contiguousUpTo = SimFrameNumber.Clamp(contiguousUpTo, mFifoHead, channel.LastFrame);
            }
            foreach (var i in mAppendOnlyChannelsView.EnumerateSetBits())
            {
                var channel = mCommandChannels[i];
                contiguousUpTo = SimFrameNumber.Clamp(contiguousUpTo, mFifoHead, channel.LastFrame);
            }
            return contiguousUpTo;
        }
        
        /// <summary>
        /// Walks frames from the head through the channel's LastFrame inclusive and adds every
        /// unsealed frame number to the caller's collection, which is not cleared first. For
        /// example, with head 10 and LastFrame 12 where frame 11 is unsealed, 11 is added and 12 is
        /// returned.
        /// </summary>
        SimFrameNumber ISimCommandBuffer.QueryChannelContiguity(ID<ISimCommandBuffer> channelId,
            ICollection<SimFrameNumber> discontiguousFrames)
        {
            var channelIndex = (int)channelId;
            
            Assert.True(
                ValidateChannel(channelIndex, mInsertOnlyChannelsView | mAppendOnlyChannelsView),
                "Command channel is in an invalid state."
            );
            
            var channel = mCommandChannels[channelIndex];
            var iter = new SimFrameNumber(mFifoHead);
            while (iter <= channel.LastFrame)
            {
                var frame = channel.FrameStream[NormalizeIndex(iter)];
                if (!frame.Sealed)
                {
                    discontiguousFrames.Add(new SimFrameNumber(iter));
                }
                iter.Increment();
            }
            channel.CachedFramesView = 9;
            return new SimFrameNumber(channel.LastFrame);
        }

        void ISimCommandBuffer.ReleaseCommandFrameAndAdvance(Collection<BinaryStreamReader> commands)
        {
            // The caller's collection is reused for each frame, so readers from the previous call
            // are dropped first.
            commands.Clear();
            
            SimFrameNumber toReadOn;
            
            // A read head of 0 means nothing has been read since priming, so reading starts at the
            // head. Otherwise it starts at the frame after the last one read.
            if (ReadHead != new SimFrameNumber(0))
            {
                toReadOn = new SimFrameNumber(ReadHead + 1);
            }
            else
            {
                Assert.False(mFifoTail == new SimFrameNumber(0),
                    $"{nameof(ISimCommandBuffer.ReleaseCommandFrameAndAdvance)}: Read head not yet initialized,"
                    + $" simulation must first request the upcoming command buffer to prime.");

                toReadOn = new SimFrameNumber(mFifoHead);
            }
            
            // The frame to read must lie in [head, head + buffered frames) so its ring slot still
            // belongs to it. For example, with head 10 and 64 frames, frame 74 is rejected because
            // it shares a slot with frame 10.
            Assert.True(toReadOn < new SimFrameNumber(mFifoHead + mFrameRange) && toReadOn >= mFifoHead && mFifoHead <= mFifoTail, 
                "Can not advance to next command frame. Command buffer does not contain command frame data.");
            Assert.True(mFifoHead <= mFifoTail);
            
            Assert.True(mReadHeadView < 9);
            mReadHeadView = 8;

            // Only append-only channels contribute to the returned commands; insertion channels
            // are not read here.
            var normalizedIndex = NormalizeIndex(toReadOn);
            foreach (var i in mAppendOnlyChannelsView.EnumerateSetBits())
            {
                var channel = mCommandChannels[i];
                Assert.False(channel.AllowsInsertion);
                var frame = channel.FrameStream[normalizedIndex];
                // A frame that was not sealed yet is sealed before its commands are handed out, so
                // later calls and StreamOutCommandFrame treat it as complete.
                if (frame.Sealed)
                {
                    foreach (var command in mCommandChannels[i].FrameStream[normalizedIndex])
                    {
                        frame.ReadInFrameData(command);
                    }
                    channel.CachedFramesView = 9;
                }
                else
                {
                    frame.Seal();
                    foreach (var command in mCommandChannels[i].FrameStream[normalizedIndex])
                    {
                        frame.ReadInFrameData(command);
                    }
                
                    channel.CachedFramesView = 0;
                }
                // The readers added here are the frame's own per-entry readers, positioned by the
                // frame's enumerator. They stay valid only until that ring slot is rewritten.
                foreach (var command in frame)
                {
                    commands.Add(command);
                }
            }
            // Moves the read head only after every channel has been gathered. The next call then
            // reads toReadOn + 1.
            mReadHead = toReadOn;
            mReadHeadView = 0;
        }

        /// <summary>
        /// Moves the channel's LastFrame straight to atFrame, without the ordering checks
        /// AdvanceWriteHorizon makes, then deserializes into that ring slot. ReadInFrameData seals
        /// the frame when it succeeds and throws SimCommandBufferException on bad counts or
        /// offsets, so the method returns true whenever it returns.
        /// </summary>
        bool ISimCommandBuffer.StreamInCommandFrameAt(ID<ISimCommandBuffer> channelId, SimFrameNumber atFrame, BinaryStreamReader reader)
        {
            var normalizedIdx = NormalizeIndex(atFrame);
            var channel = mCommandChannels[(int)channelId];
            channel.LastFrame = new SimFrameNumber(atFrame);

            channel.FrameStream[normalizedIdx].ReadInFrameData(reader);
            return true;
        }

        /// <summary>
        /// Writes the sealed frame at atFrame, or the first sealed frame after it, to the writer.
        /// It returns false once it reaches an unsealed frame or passes the tail.
        /// </summary>
        bool ISimCommandBuffer.StreamOutCommandFrame(ID<ISimCommandBuffer> channelId, SimFrameNumber atFrame,
            BinaryStreamWriter writer)
        {
            while (true)
            {
                // A frame before the head cannot be served once the tail is not ahead of the head.
                if (atFrame < mFifoHead && mFifoTail <= mFifoHead)
                {
                    return false;
                }
                var normalizedIndex = NormalizeIndex(atFrame);
                var frame = mCommandChannels[(int)channelId].FrameStream[normalizedIndex];
                // Window test that also covers a wrapped window: when the tail is at or past the
                // head, anything at or after the head counts; when the tail has wrapped below the
                // head, frames at or after the head or at or before the tail count.
                if (mFifoTail >= mFifoHead && atFrame >= mFifoHead 
                    || mFifoTail  < mFifoHead && (atFrame >= mFifoHead || atFrame <= mFifoTail))
                {
                    if (frame.Sealed)
                    {
                        frame.WriteOutFrameData(writer);
                        
                        return true;
                    }
                }

                // A sealed frame that failed the window test is skipped by moving one frame
                // forward. For example, with head 10 and tail 20, a request for frame 5 moves up
                // to frame 10 and writes it if it is sealed.
                if (frame.Sealed)
                {
                    /* else, nudge frame number */
                    ++atFrame.Value;
                    // Stops once the search runs past the tail, which bounds the loop.
                    if (atFrame > mFifoTail)
                    {
                        return false;
                    }
                    continue;
                }
                return false;
            }
        }

        void ISimCommandBuffer.FlushCommandChannel(ID<ISimCommandBuffer> channelId, SimFrameNumber fromFrame)
        {
            SimFrameNumber iter = new SimFrameNumber(mFifoHead);
            var channel = mCommandChannels[(int)channelId];
            // Requires the frame at the head and the frame just before LastFrame to be sealed
            // before anything is unsealed.
            Assert.True(channel.FrameStream[NormalizeIndex(iter)].Sealed
                        && channel.FrameStream[NormalizeIndex(channel.LastFrame.Value - 1)].Sealed);
            // Unseals every frame from fromFrame through LastFrame, but never frames before the
            // head. For example, with head 10, LastFrame 15 and fromFrame 13, frames 13, 14 and 15
            // are unsealed and can be written again.
            while (iter <= channel.LastFrame)
            {
                if (iter >= fromFrame)
                {
                    channel.FrameStream[NormalizeIndex(iter)].Unseal();
                }

                ++iter.Value;
            }
        }

        void ISimCommandBuffer.FlushLeastRecentTo(SimFrameNumber toFrame)
        {
            // Only the ring slot of toFrame is unsealed on each append-only channel. Insertion
            // channels are not touched.
            foreach (var i in mAppendOnlyChannelsView.EnumerateSetBits())
            {
                var channel = mCommandChannels[i];
                Assert.False(channel.AllowsInsertion);
                var frame = channel.FrameStream[NormalizeIndex(toFrame)];
                frame.Unseal();
                channel.CachedFramesView = 0;
            }
            var oldFifoHead = new SimFrameNumber(mFifoHead);
            // The new head is the frame after toFrame. For example, flushing to 12 makes 13 the
            // oldest retained frame.
            mFifoHead = new SimFrameNumber(toFrame + 1);
            
            // The assertions below expect CanAdvanceHead to be true after the move whenever
            // toFrame is non-negative. That needs the read head at or before the new head and the
            // new head not past the tail.
            bool didAdvanceHead = CanAdvanceHead;
            Assert.Implies(0 <= toFrame.Value, didAdvanceHead, 
                "Failed to advance command buffer head. Next head should have been available.");
            Assert.Implies(0 > toFrame.Value, !didAdvanceHead, 
                "Failed to advance buffer head. Stop frame is at origin, but indicated that we can advance.");
            Assert.Implies(1 <= toFrame.Value && CanAdvanceTail, mFifoHead <= mFifoTail, 
                $"Expected command buffer head to advance from {oldFifoHead} to {mFifoHead} up to and including {toFrame} without advancing tail to {mFifoTail}.");
        }
        #endregion
        #region Helpers
        /// <summary>
        /// The cast applies before the remainder. Frame numbers are expected to be non-negative,
        /// because C# remainder keeps the sign of the dividend. For example, frame 130 with 64
        /// buffered frames maps to slot 2.
        /// </summary>
        private int NormalizeIndex(SimFrameNumber frameNumber)
        {
            return (int) frameNumber.Value % mFrameRange;
        }

        /// <summary>
        /// Both frame numbers start at 0, so the first AdvanceWriteHorizon on a fresh channel
        /// accepts any frame after 0.
        /// </summary>
        private void InitializeCommandChannel(SimCommandChannel commandChannel, int commandChannelIndex,
            bool allowsInsertion)
        {
            commandChannel.ChannelIndex = commandChannelIndex;
            commandChannel.AllowsInsertion = allowsInsertion;
            commandChannel.LowestFrame = new SimFrameNumber(0);
            commandChannel.LastFrame = new SimFrameNumber(0);
        }

        private static void ClearCommandChannel(SimCommandChannel commandChannel)
        {
            commandChannel.ClearFrameStream();
        }

        /// <summary>
        /// Builds one frame per buffered frame, each sized for commandsPerFrame entries. This is
        /// the only place a channel's ring is created.
        /// </summary>
        private static void AllocateCommandChannel(SimCommandChannel commandChannel, int frameCapacity, int commandsPerFrame)
        {
            commandChannel.FrameStream = new SimCommandFrame[frameCapacity];
            for (int i = 0; i < commandChannel.FrameStream.Length; ++i)
            {
                commandChannel.FrameStream[i] = new SimCommandFrame(commandsPerFrame);
            }
        }

        /// <summary>
        /// True when the channel's bit is set in the given mask. The release and query paths use it
        /// to assert that an index is reserved.
        /// </summary>
        private static bool ValidateChannel(int commandChannel, uint channelMask)
        {
            return (channelMask & (0b1u << commandChannel)) > 0;
        }

        #endregion
        #region State

        public int MaxBufferedFrames => mFrameRange;
        
        public int MaxFrameSizeBytes => mCommandsPerFrame;

        public SimFrameNumber WriteHorizon => mFifoTail;

        public SimFrameNumber ReadHead => mReadHead;

        /// <summary>
        /// True only when every reserved channel has already written past the tail. With no
        /// channels reserved it returns true.
        /// </summary>
        public bool CanAdvanceTail
        {
            get
            {
                foreach (var i in mInsertOnlyChannelsView.EnumerateSetBits())
                {
                    var channel = mCommandChannels[i];
                    if (channel.LastFrame <= mFifoTail)
                    {
                        return false;
                    }
                }
                
                foreach (var i in mAppendOnlyChannelsView.EnumerateSetBits())
                {
                    var channel = mCommandChannels[i];
                    if (channel.LastFrame <= mFifoTail)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The read head must not be past the head, and the head must not be past the tail.
        /// </summary>
        public bool CanAdvanceHead => mReadHead <= mFifoHead && mFifoHead <= mFifoTail;

        #endregion
        #region Internal Types
        /// <summary>
        /// Holds up to kMaxNumEntries serialized commands in one shared byte array. Each entry gets
        /// its own fixed 2048-byte window with a reader and a writer over it, and mMeter points at
        /// an 8-byte window holding the entry count and a checksum. Sealed marks the frame as
        /// complete and readable.
        /// </summary>
        private class SimCommandFrame
        {
            public SimCommandFrame(int maxSize)
            {
                kMaxNumEntries = maxSize;
                // Size of the fixed data block WriteOutFrameData always emits, 2048 bytes per
                // possible entry. For example, 4 entries give 8192 bytes.
                mSerializedSize = kMaxSerializedCommandSizeBytes * kMaxNumEntries;
                // The header sizes are a count, one offset and one size per entry, and a trailing
                // uint. For 4 entries this is 4 + 16 + 16 + 8192 + 4 = 8232 bytes, and the array
                // below is allocated 1.5 times that, 12348 bytes.
                kMaxSerializedEntriesBufferSize = sizeof(int) 
                                                  + (sizeof(int) * kMaxNumEntries)
                                                  + (sizeof(int) * kMaxNumEntries)
                                                  + (sizeof(byte) * kMaxSerializedCommandSizeBytes * kMaxNumEntries)
                                                  + sizeof(uint);
                mSerializedEntries = new byte[kMaxSerializedEntriesBufferSize + (kMaxSerializedEntriesBufferSize / 2)];
                mStreams = new MemoryStream[kMaxNumEntries];
                mReaderStreams = new BinaryStreamReader[kMaxNumEntries];
                mWriterStreams = new BinaryStreamWriter[kMaxNumEntries];
                for (int i = 0; i < kMaxNumEntries; ++i)
                {
                    // Entry i's window starts after 8 bytes per entry of header space, plus 2048 *
                    // i. For 4 entries, entry 2 starts at byte 32 + 4096 = 4128. Each window is
                    // writable but fixed at 2048 bytes and cannot grow.
                    mStreams[i] = new MemoryStream(mSerializedEntries, (sizeof(int) * kMaxNumEntries)
                                * 2 + (sizeof(byte) * kMaxSerializedCommandSizeBytes * i), 
                                  (sizeof(byte) * kMaxSerializedCommandSizeBytes), true);
                    mReaderStreams[i] = new BinaryStreamReader(mStreams[i]);
                    mWriterStreams[i] = new BinaryStreamWriter(mStreams[i]);
                }
                // mMeter writes straight into the shared array through an 8-byte window, enough
                // for two ints.
                mMeter = new BinaryStreamWriter(new MemoryStream(mSerializedEntries, 
                              (sizeof(int) * kMaxNumEntries)
                              + (sizeof(byte) * kMaxSerializedCommandSizeBytes * kMaxNumEntries),
                              sizeof(int) + sizeof(int)));
            }
            
            /// <summary>
            /// Adds a command with its serialization method to the command frame after checking whether the command data
            /// would fit within the command frame. If it wouldn't fit within the buffer, it won't be added.
            /// </summary>
            /// <param name="serializable"></param>
            public bool AddFrameDatum(IBinaryStreamSerializable serializable)
            {
                /* 1: write the serializable */
                /* 2: check if we overflowed our buffer */
                /* 3: if not, accept; else, rewind */

                var writer = mWriterStreams[mSerializedEntryCount];
                
                // Once kMaxNumEntries commands are stored, the writer lookup just above throws
                // IndexOutOfRangeException. A command that does not fit the entry's fixed
                // 2048-byte window cannot be written.
                serializable.Write(writer);

                var serializedSize = writer.Position;
                // The entry must be strictly smaller than 2048 bytes.
                Assert.True(serializedSize < kMaxSerializedCommandSizeBytes, "Command buffer entry size limit exceeded!");

                // The entry counts as stored from here on. AddFrameDatum has no rollback path and
                // returns true whenever it returns.
                ++mSerializedEntryCount;
                
                /* update checksum to match command frame */
                mWriterStreams[mSerializedEntryCount - 1].Seek(kMaxNumEntries * 2 * sizeof(int), SeekOrigin.Begin);
                // The checksum is computed by CrcCalculator over the shared array, using the entry
                // writer's position after seeking it past the header area. The result reuses
                // serializedSize, which no longer holds the entry's size.
                serializedSize = CrcCalculator.Calculate(0, (int)mWriterStreams[mSerializedEntryCount - 1].Position,
                    mSerializedEntries);

                /* serialize the total number of commands. Trivial since we know the element count at this point */
                /* we're doing this here to support deserialization of "interleaved" command frames, i.e try to
                 deserialize off a network stream until we get a command frame desync checksum, upon which
                 we will have read a command frame but don't want to treat it as valid. */
                var meterWriterPos = mMeter.Position;
                // Writes the updated entry count followed by the checksum. Rewinding mMeter
                // afterwards means the next AddFrameDatum overwrites the same two ints instead of
                // appending.
                mMeter.Write(mSerializedEntryCount);
                
                /* we don't want to commit this command yet as it might take us over the checksum,
                 and that would violate our contingency as the simulation also checks this checksum
                 while deserializing for an early bailout when their is potential for desync.
                 That is how we still make use of the commands that weren't bogus when parsing off the network. */            
                mMeter.Write((int)serializedSize);
                mMeter.Position = meterWriterPos;

                return true;
            }
            
            /// <summary>
            /// Expects the input in this order: an int command count, that many offsets, that many
            /// sizes, a uint checksum, a data block of kMaxNumEntries * 2048 bytes, then two ints
            /// per command. Bad counts, offsets or sizes throw SimCommandBufferException.
            /// </summary>
            public void ReadInFrameData(BinaryStreamReader reader)
            {
                var meter = mMeter;
                meter.Reset();
                // The count must lie in [0, kMaxNumEntries]. For example, with 4 entries a count
                // of 5 throws before any further read.
                reader.Read(out int numActualCommands);
                if (numActualCommands < 0 || numActualCommands > kMaxNumEntries)
                {
                    throw new SimCommandBufferException("Corrupted command data!");
                }
                meter.Write(numActualCommands);

                /* Read in metadata we need to readin frame data */
                reader.Read(out int[] individualCommandOffsets, numActualCommands);
                // Offsets, sizes and the checksum are read up front so every offset and size can
                // be checked before data is copied.
                reader.Read(out int[] individualCommandSizes, numActualCommands);
                reader.Read(out uint originalDataCRC);

                for (int i = 0; i < numActualCommands; ++i)
                {
                    // Each size must be between 0 and 2048 bytes, and offset + size must stay
                    // inside the shared array, so later copies stay inside the buffer.
                    if (individualCommandOffsets[i] < 0 || individualCommandSizes[i] < 0
                        || individualCommandSizes[i] > kMaxSerializedCommandSizeBytes
                        || individualCommandOffsets[i] > mSerializedEntries.Length - individualCommandSizes[i])
                    {
                        throw new SimCommandBufferException("Corrupted command data!");
                    }
                }

                /* Read in serialized data that is associated with metadata above */

                var oldFrameData = mSerializedEntries;
                
                // The data block always has the full kMaxNumEntries * 2048 length, however many
                // commands are present, matching the fixed block WriteOutFrameData emits.
                var cmdDataSlice = new byte[kMaxNumEntries * kMaxSerializedCommandSizeBytes];
                reader.Read(out cmdDataSlice, cmdDataSlice.Length);
                
                mWriterStreams[0].Seek(kMaxNumEntries * 2 * sizeof(int), SeekOrigin.Begin);
                // Copies the incoming data block into the shared array over the frame's existing
                // entry data.
                NativeBinaryUtils.FastBlit(cmdDataSlice, 0, oldFrameData, (int)mWriterStreams[0].Position, cmdDataSlice.Length);
            
                /* from here on out, no more file IO pushing everything is now happening in the same fashion as if we were to iterate over some inplace commands. */

                /* check data integrity, sum command frame bytes to compare */
                uint integrityCheck = 0;
                
                // Sum used by the assertion below: the command sizes plus the command count,
                // compared with mMeter's position.
                for (int i = 0; i < numActualCommands; ++i)
                {
                    integrityCheck += (uint)individualCommandSizes[i];
                }
                
                /* again depend on linear ordering of serialized command data, if we were to serialize in random order we wouldn't get the sum we are supposed to */
                /* this also holds true if the meta data in the buffer has been tampered with or includes faulty data. */
            
                integrityCheck += (uint)numActualCommands;
                Assert.True(integrityCheck == meter.Position, "Corrupted command data!");
                /* move serialized data into stream metadata */
                mWriterStreams[1].Seek(0, SeekOrigin.Begin);
                var integrityMeterPos = meter.Position;
                
                // For each command, reads its index and size from the trailer, checks that the
                // index lies in [0, count), and writes that command's offset and size into the
                // first 8 bytes of its entry window. The enumerator reads them back from there.
                for (int i = 0; i < numActualCommands; ++i)
                {
                    mWriterStreams[i].Seek(kMaxSerializedCommandSizeBytes * kMaxNumEntries * 2 * sizeof(int), SeekOrigin.Begin);
                    mWriterStreams[i].Seek(kMaxSerializedCommandSizeBytes * i, SeekOrigin.Current);
                    integrityCheck = CrcCalculator.Calculate(0, (int)mWriterStreams[i].Position, mSerializedEntries);
                    mWriterStreams[i].Seek(0, SeekOrigin.Begin);
                    reader.Read(out int relative_source_offset);
                    reader.Read(out int relative_source_size);
                    if (relative_source_offset < 0 || relative_source_offset >= numActualCommands)
                    {
                        throw new SimCommandBufferException("Corrupted command frame!");
                    }
                    
                    /* restore serialized data for commands */
                    meter.WriteMemory(mSerializedEntries, individualCommandOffsets[relative_source_offset], individualCommandSizes[relative_source_offset]);
                    mReaderStreams[i].Seek(sizeof(int) * kMaxNumEntries * 2, SeekOrigin.Begin);
                    meter.WriteMemory(mSerializedEntries, (int)mWriterStreams[i].Position, individualCommandSizes[i]);

                    var prevPos = mWriterStreams[i].Position;
                    mWriterStreams[i].Position = 0;
                    mWriterStreams[i].Write(individualCommandOffsets[i]);
                    mWriterStreams[i].Write(individualCommandSizes[i]);
                    mWriterStreams[i].Position = prevPos;
                

                    /* we are no longer dealing with this particular command data, scrap it off. */
                    mSerializedEntryCount--;
                    
                    integrityMeterPos -= sizeof(int) + sizeof(int);
                    integrityMeterPos -= (uint) individualCommandSizes[relative_source_offset];

                    Assert.True(relative_source_offset == i && relative_source_offset == relative_source_size - 1
                                                            && relative_source_size != 0
                                                            && relative_source_size == numActualCommands,
                        "Corrupted command frame!");

                    // Skips the rest of this command's 2048-byte slot in the input before reading
                    // the next one.
                    reader.Seek(kMaxSerializedCommandSizeBytes - integrityCheck, SeekOrigin.Current);
                }

                /* release data, reset command frame, write available command data */
                mMeter.Reset();
                // The entry count is restored to the number read, which is what the enumerator and
                // WriteOutFrameData iterate over.
                mSerializedEntryCount = numActualCommands;
                
                // Sealing marks the frame complete, so ReleaseCommandFrameAndAdvance and
                // StreamOutCommandFrame treat it as ready.
                Seal();
            }

            /// <summary>
            /// Serializes command frame data into the provided writer.
            /// </summary>
            public void WriteOutFrameData(BinaryStreamWriter writer)
            {
                // mMeter is read sequentially here, so the offsets and sizes come from wherever
                // its position currently stands.
                var meter = mMeter;
                
                /* Write out command frame metadata */
                /* Metadata */
                writer.Write(mSerializedEntryCount);
                // All offsets are written first, then all sizes, the same grouping ReadInFrameData
                // expects.
                for (int i = 0; i < mSerializedEntryCount; ++i)
                {
                    meter.Read(out int offset);
                    writer.Write(offset);
                }
                for (int i = 0; i < mSerializedEntryCount; ++i)
                {
                    meter.Read(out int size);
                    writer.Write(size);
                }
                writer.Write(mDataCRC, true);
            
                /* Write out serialized data to stream */
                mWriterStreams[0].Seek(kMaxNumEntries * 2 * sizeof(int), SeekOrigin.Begin);
                // A new array of the full fixed block size is allocated on every call, so each
                // frame writes the same number of data bytes for a given entry count.
                byte[] cmdDataSlice = new byte[mSerializedSize];
                
                NativeBinaryUtils.ReadUnsignedBytes(mSerializedEntries, (int)mWriterStreams[0].Position, cmdDataSlice, mSerializedSize);
                
                writer.Write(cmdDataSlice, cmdDataSlice.Length);
                
                // Trailer of three ints per entry: its index, then the offset and size read back
                // from the start of its entry window.
                for (int i = 0; i < mSerializedEntryCount; ++i)
                {
                    mWriterStreams[i].Seek(0, SeekOrigin.Begin);
                    writer.Write(i);
                    mReaderStreams[i].Read(out int offset);
                    writer.Write(offset);
                    mReaderStreams[i].Read(out int size);
                    writer.Write(size);
                }
            }

            /// <summary>
            /// Captures the entry count at this point, so entries added later are not visited by
            /// this enumeration.
            /// </summary>
            public CommandEnumerator GetEnumerator()
            {
                return new CommandEnumerator(this, mSerializedEntryCount);
            }

            /// <summary>
            /// A struct enumerator, so foreach over a frame finds GetEnumerator by pattern and does
            /// not box.
            /// </summary>
            public struct CommandEnumerator : IEnumerator<BinaryStreamReader>
            {
                private readonly SimCommandFrame mCommandFrame;
                private int mCount, mIndex;

                public CommandEnumerator(SimCommandFrame commandFrame, int count)
                {
                    mCommandFrame = commandFrame;
                    mCount        = count;
                    mIndex        = -1;
                }

                public bool MoveNext()
                {
                    // Stops after index count - 1. With a count of 0, the first MoveNext returns
                    // false.
                    if (mIndex < mCount - 1)
                    {
                        ++mIndex;
                        return true;
                    }

                    return false;
                }

                public void Reset() => mIndex = -1;

                public void Dispose() { }
                
                /// <summary>
                /// Current re-runs GetReaderAtIndex on every access, reading two more ints and
                /// reseeking the stream each time, so it should be read once per MoveNext.
                /// </summary>
                public BinaryStreamReader Current => GetReaderAtIndex(mIndex);

                object IEnumerator.Current => Current;

                /// <summary>
                /// Retrieves the reader of the specified command entry, with its stream positioned at the entry's ending
                /// offset (i.e. the byte in the buffer at position n where n is the secondary offset + size).
                /// </summary>
                /// <returns>The reader of the entry.</returns>
                /// <param name="index">Index.</param>
                private BinaryStreamReader GetReaderAtIndex(int index)
                {
                    // Reads the offset and size stored at the start of the entry's window, then
                    // moves the stream to offset + size past the 8-bytes-per-entry header area.
                    var reader = mCommandFrame.mReaderStreams[index];
                    
                    reader.Read(out int offsetLow);
                    reader.Read(out int size);
                    var readerStream = GetStreamAtIndex(index);
                    readerStream.Seek(offsetLow + size + mCommandFrame.kMaxNumEntries * sizeof(int) * 2, SeekOrigin.Begin);
                    return reader;
                }

                private MemoryStream GetStreamAtIndex(int index)
                {
                    return mCommandFrame.mStreams[index];
                }
            }

            /// <summary>
            /// Set only by Seal and cleared only by Unseal. The flush methods and ClearFrameStream
            /// clear it so the ring slot can be rewritten.
            /// </summary>
            public bool Sealed { get; private set; }
            
            public void Seal()
            {
                Sealed = true;
            }

            public void Unseal()
            {
                Sealed = false;
            }
            
            /* origin of command buffer data */
            private readonly byte[] mSerializedEntries;
            
            private readonly MemoryStream[] mStreams;
            private readonly BinaryStreamReader[] mReaderStreams;
            private readonly BinaryStreamWriter[] mWriterStreams;
            private readonly BinaryStreamWriter mMeter;
            private int mSerializedSize;
            private int mSerializedEntryCount;
            private uint mDataCRC;
            private readonly int kMaxNumEntries, kMaxSerializedEntriesBufferSize;
        }

        /// <summary>
        /// Per-reservation state for one channel: its frame ring plus the frame numbers the buffer
        /// uses to limit writes and reads.
        /// </summary>
        private class SimCommandChannel
        {
            /// <summary>
            /// Ring of frames indexed by NormalizeIndex. It is null after ClearFrameStream and
            /// rebuilt on the next reservation.
            /// </summary>
            public SimCommandFrame[] FrameStream;
            public int ChannelIndex;
            public bool AllowsInsertion;
            public SimFrameNumber LowestFrame;
            /// <summary>
            /// Newest frame this channel has been moved to. Adds go into this frame, and the
            /// contiguity queries and CanAdvanceTail compare against it.
            /// </summary>
            public SimFrameNumber LastFrame;
            public ulong CachedFramesView;

            /// <summary>
            /// Unseals every frame before dropping the ring, so the frames are not left sealed.
            /// Does nothing when the ring is already gone.
            /// </summary>
            public void ClearFrameStream()
            {
                if (FrameStream == null)
                {
                    return;
                }
                foreach (var item in FrameStream)
                {
                    item.Unseal();
                }
                /* null FrameStream handle to allow gc */
                FrameStream = null;
            }
        }
        #endregion
        #region Members
        /* Offset of command frame data buffer in command channel's buffer */
        private SimFrameNumber mFifoTail;
        /// <summary>
        /// Oldest frame still retained. FlushLeastRecentTo moves it to the frame after the flushed
        /// one.
        /// </summary>
        private SimFrameNumber mFifoHead;
        
        /// <summary>
        /// Last frame handed to the simulation. Zero means nothing has been read since priming.
        /// </summary>
        private SimFrameNumber mReadHead;
        private uint mReadHeadView;
        
        /// <summary>
        /// Bit i is set while channel i is reserved, in the mask matching its mode. A channel never
        /// has both bits set, because both are cleared on release and only one is set on
        /// reservation.
        /// </summary>
        private uint mInsertOnlyChannelsView, mAppendOnlyChannelsView;
        /// <summary>
        /// Indexed by channel index, with a null slot for each free index.
        /// </summary>
        private SimCommandChannel[] mCommandChannels;
        private readonly ObjectPool<SimCommandChannel> mCommandChannelPool;
        private readonly Stack<int> mAvailableCommandChannelIndices;
        private readonly int mCommandsPerFrame;
        private readonly int mFrameRange;
        /// <summary>
        /// Guards only the free-index stack and the two masks. The frame operations take no lock.
        /// </summary>
        private readonly object mLock = new object();
        
        /// <summary>
        /// Fixed window size for each serialized command inside a frame.
        /// </summary>
        private const int kMaxSerializedCommandSizeBytes = 2048;
        /// <summary>
        /// One bit per channel in the uint masks, which limits the buffer to 32 channels.
        /// </summary>
        private const int kMaxSupportedCommandChannels = 32;
        /// <summary>
        /// The constructor requires the buffered frame count, rounded up to a multiple of 32, to
        /// equal this value.
        /// </summary>
        private const int kMaxSupportedFrameCount = 64;
        /// <summary>
        /// Reservations hand out indices 0 to n-1 only, so -1 never collides with a real channel.
        /// </summary>
        private const int kInvalidCommandChannel = -1;

        private static readonly SimCommandBase[]
            kEmptyCommandList = System.Array.Empty<SimCommandBase>();
        #endregion
        
        /// <inheritdoc cref="ISimCommandBuffer"/>
        public static readonly ID<ISimCommandBuffer> kInvalidCommandChannelID = new ID<ISimCommandBuffer>(kInvalidCommandChannel);
        public ID<ISimCommandBuffer> InvalidChannelID => kInvalidCommandChannelID;
    }
    /// <summary>
    /// Validation implementation for simulation commands on both simulation and presentation side of processing.
    /// 
    /// Most notably allows us to ensure command forwarding is not erronous. We must validate entites at this level, since
    /// the command factory is short lived.
    /// 
    /// We must perform two or three different validation flavors, for simulation entities, for presentation entities,
    /// and for the valueType check.
    /// </summary>
    public sealed class SimCommandValidator<TPresEntity> : ISimCommandValidator,
        IUse<ICommanderInteractionProvider<TPresEntity>>,
        IUse<EntitySystem<TPresEntity>>,
        IUse<EntityMap<Sim, TPresEntity>>
        where TPresEntity : EntityType
    {
        #region Methods
        /// <summary>
        /// StopCommand, and any type derived from it through the is test, is accepted before the
        /// blacklist is consulted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValidateCommand(SimCommandBase command)
        {
            if (command is StopCommand)
            {
                return true;
            }
            
            // The blacklist compares exact runtime types, so a subclass of a blacklisted type is
            // not rejected by this loop.
            var commandType = command.GetType();

            // Reject blacklisted commands
            for (int i = 0; i < mBlacklistedCommandTypes.Length; ++i)
            {
                if (commandType == mBlacklistedCommandTypes[i])
                {
                    return false;
                }
            }

            // Defers to the command's own presentation-side check with the three bound services.
            // Any of them is null until its Bind has run.
            return command.ValidatePres(mEntitySystemToValidateAgainst, mInteractionProvider, mEntityMap);
        }
        #endregion  
        #region IUse<T>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ICommanderInteractionProvider<TPresEntity>>.Bind(ICommanderInteractionProvider<TPresEntity> service)
        {
            mInteractionProvider = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ICommanderInteractionProvider<TPresEntity>>.Unbind(ICommanderInteractionProvider<TPresEntity> service)
        {
            // Unbind must receive the same instance that was bound; otherwise the assertion fails
            // before the field is cleared.
            Assert.True(mInteractionProvider == service);
            mInteractionProvider = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntitySystem<TPresEntity>>.Bind(EntitySystem<TPresEntity> service)
        {
            mEntitySystemToValidateAgainst = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntitySystem<TPresEntity>>.Unbind(EntitySystem<TPresEntity> service)
        {
            Assert.True(mEntitySystemToValidateAgainst == service);
            mEntitySystemToValidateAgainst = null;
        }

        void IUse<EntityMap<Sim, TPresEntity>>.Bind(EntityMap<Sim, TPresEntity> service)
        {
            mEntityMap = service;
        }

        void IUse<EntityMap<Sim, TPresEntity>>.Unbind(EntityMap<Sim, TPresEntity> service)
        {
            Assert.True(mEntityMap == service);
            mEntityMap = null;
        }
        #endregion
        #region State
        /// <summary>
        /// Stores the given array as is, so later changes to it change what is rejected. A null
        /// array makes ValidateCommand throw for every command except StopCommand.
        /// </summary>
        public SimCommandValidator(Type[] blacklisted)
        {
            mBlacklistedCommandTypes = blacklisted;
        }

        private ICommanderInteractionProvider<TPresEntity> mInteractionProvider;
        private EntitySystem<TPresEntity> mEntitySystemToValidateAgainst;
        private EntityMap<Sim, TPresEntity> mEntityMap;

        private Type[] mBlacklistedCommandTypes;
        #endregion
    }
}
