/*
 * Holds issued commands in a locked list until the simulation takes them for a frame. Enqueue
 * stamps each command with the next CommandOrder and signals mCommandArrived, which Wait blocks
 * on. ConsumeCommandsForFrame moves every due command into a reused array and returns a span over
 * it, and SortCommandsForTick then reorders that span in place. The lock covers the list and the
 * order counter, so the producer and the consumer may run on different threads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Carbon.Core;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// The queue of command objects beside the frame ring: the controller's thread enqueues, the sim
    /// thread waits and consumes. A command gets its CommandOrder when it is enqueued, so a frame's
    /// commands run in the order they were issued.
    /// </summary>
    internal partial class SimCommandBuffer
    {
        /// <summary>
        /// Guards mWaitingCommands and mNextCommandOrder; every read or write of either happens
        /// inside a lock on this object.
        /// </summary>
        private readonly object mQueueLock = new object();
        private readonly List<SimCommandBase> mWaitingCommands = new List<SimCommandBase>();
        /// <summary>
        /// An auto-reset event releases one waiter and then resets itself, so several Enqueue calls
        /// before a Wait wake it only once, and a Set with nobody waiting stays pending for the
        /// next Wait.
        /// </summary>
        private readonly AutoResetEvent mCommandArrived = new AutoResetEvent(false);
        /// <summary>
        /// Reused by every consume call and doubled when full, so a span returned earlier is
        /// overwritten by the next ConsumeCommandsForFrame.
        /// </summary>
        private SimCommandBase[] mConsumedCommands = new SimCommandBase[16];
        private int mNextCommandOrder;
        private int mNextQueueChannel;
        private int mLocalBufferCommandCount;

        public int LocalBufferCommandCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mLocalBufferCommandCount; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ID<ISimCommandBuffer> RegisterChannel()
        {
            // Interlocked.Increment returns the new value, so the first channel is 1 and
            // concurrent callers never receive the same id.
            return new ID<ISimCommandBuffer>(Interlocked.Increment(ref mNextQueueChannel));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Enqueue(SimCommandBase command, ID<ISimCommandBuffer> channelId)
        {
            lock (mQueueLock)
            {
                // Stamped inside the lock, so order numbers follow list order: commands enqueued
                // as A then B get 0 and 1.
                command.CommandOrder = mNextCommandOrder++;
                mWaitingCommands.Add(command);
            }
            // Signalled only after the command is in the list, so a woken Wait finds it there.
            mCommandArrived.Set();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Wait(int milliseconds)
        {
            // Returns when a command arrives or when the timeout passes, whichever comes first.
            mCommandArrived.WaitOne(milliseconds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Drain()
        {
            lock (mQueueLock)
            {
                // Clears the waiting commands but keeps mNextCommandOrder, so commands enqueued
                // afterwards continue the numbering.
                mWaitingCommands.Clear();
            }
        }

        /// <summary>
        /// A command with an infinite frame is due on the first frame consumed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConsumeCommandsForFrame(SimFrameNumber frame, ref Span<SimCommandBase> commands, int maxCommands)
        {
            int count = 0;
            lock (mQueueLock)
            {
                // The index moves on only when the command stays, because RemoveAt shifts the next
                // command into slot i.
                for (int i = 0; i < mWaitingCommands.Count;)
                {
                    SimCommandBase command = mWaitingCommands[i];
                    // A maxCommands of 0 means no limit. At frame 5, waiting commands due at 3, 7
                    // and Infinity give up 3 and Infinity and keep 7; once the limit is reached,
                    // later due commands stay waiting in list order.
                    if ((command.Frame.IsInfinite || command.Frame <= frame) && (maxCommands == 0 || count < maxCommands))
                    {
                        if (count == mConsumedCommands.Length)
                        {
                            // count equals the array length here, which starts at 16, so doubling
                            // never yields zero.
                            Array.Resize(ref mConsumedCommands, count * 2);
                        }
                        mConsumedCommands[count++] = command;
                        mWaitingCommands.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }
            // Written outside the lock; it holds the size of the batch just taken, which is 0 when
            // nothing was due.
            mLocalBufferCommandCount = count;
            commands = new Span<SimCommandBase>(mConsumedCommands, 0, count);
        }

        /// <summary>
        /// Orders by CommandOrder, then by the issuing slot, the same way on every peer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SortCommandsForTick(ref Span<SimCommandBase> commands, List<SimCommandBase> sorter)
        {
            // The commands are copied into the caller's list, sorted there and written back over
            // the same span slots; the list is cleared before and after, so it keeps no
            // references.
            sorter.Clear();
            foreach (SimCommandBase command in commands)
            {
                sorter.Add(command);
            }
            // List.Sort is not stable, so two commands equal in both keys may come out in either
            // order.
            sorter.Sort(CompareForTick);
            for (int i = 0; i < sorter.Count; ++i)
            {
                commands[i] = sorter[i];
            }
            sorter.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Span<SimCommandBase> DeserializeCommandPacket(BinaryStreamReader reader)
        {
            return SimCommandPacket.Read(reader);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Debug_EmitSelfState()
        {
            lock (mQueueLock)
            {
                return $"Waiting commands {mWaitingCommands.Count}, next order {mNextCommandOrder}, channels {mNextQueueChannel}, last consumed local {mLocalBufferCommandCount}";
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CompareForTick(SimCommandBase a, SimCommandBase b)
        {
            int order = a.CommandOrder.CompareTo(b.CommandOrder);
            // Example: two commands with order 4 and hashes 9 and 2 put the hash-2 command first;
            // commands with differing orders never compare their hashes.
            return order != 0 ? order : a.OriginatingPlayerSlotNetworkHash.CompareTo(b.OriginatingPlayerSlotNetworkHash);
        }
    }
}
