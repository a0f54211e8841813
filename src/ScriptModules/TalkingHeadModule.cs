using System;
using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Codecs;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Execution;
using Carbon.Core.Pooling;
using Carbon.Core.Time;
using Carbon.Simulation.EntityComponent;
using Carbon.Simulation.QuerySystem;
using Carbon.Audio;
using Carbon.Core.Exceptions;
using Carbon.Core.IO;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Preconditions;
using Carbon.Core.ScratchPads;
using Carbon.Protocols.ScriptModules;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Diagnostics;
using Carbon.Simulation.ScriptModules;
using Real = Carbon.Core.Numerics.Q64.Real;

namespace Carbon.Simulation.ScriptModules
{
    public partial class TalkingHeadQueue : IReleasable
    {
        /// <summary>
        /// Initial capacity of both the line queue and the callback queue.
        /// </summary>
        public const int kTalkingHeadQueueCapacity = 20;
        private static readonly WwiseShortID kTalkingHeadEventID;

        private Entity<Sim> mOwnerEntity;
        private StackPool<TalkingHeadLine> mTalkingHeadPool;
        private Queue<TalkingHeadLine> mTalkingHeadQueue;
        private TalkingHeadLine mActiveTalkingHead;
        private Queue<TalkingHeadCallback> mCallbackQueue;
        private IEventBroadcaster mEventBroadcaster;
        
        public Entity<Sim> Commander { get; private set; }

        /// <summary>
        /// Must be called before Enqueue or Update, because it creates the queues and sets the pool
        /// and broadcaster they rely on.
        /// </summary>
        public void Reserve(StackPool<TalkingHeadLine> talkingHeadPool, IEventBroadcaster eventBroadcaster, Entity<Sim> commander)
        {
            mTalkingHeadPool = talkingHeadPool;
            mTalkingHeadQueue = new Queue<TalkingHeadLine>(kTalkingHeadQueueCapacity);
            mCallbackQueue = new Queue<TalkingHeadCallback>(kTalkingHeadQueueCapacity);
            mEventBroadcaster = eventBroadcaster;
            Commander = commander;
        }
        
        public void Enqueue(string assetBundle, string bundlePath, string subtitle, string audioTrigger, Real secondsTime, IParameterizedActionDelegate<bool> callback, Real priority)
        {
            // The line comes from a shared pool; when the pool is empty the request is dropped
            // with only a recoverable error, and no callback is queued.
            if (!mTalkingHeadPool.TryPop(out TalkingHeadLine line))
            {
                string error = $"Unable to add TalkingHeadLine for commander: {Commander.Id}.";
                Errors.Recoverable(CarbonErrorCodes.ObjectPoolExhausted, error);
                return;
            }

            // When nothing is playing the line starts at once. A strictly higher priority
            // pre-empts the current line; an equal or lower priority waits in FIFO order.
            if (mActiveTalkingHead == null)
            {
                mActiveTalkingHead = line;
                KernelTimer timer = new KernelTimer(secondsTime, MilliCarbTime.Type.Real);

                //specific to LOCAL Machine Only!!!
                uint requestID = 0;
                
                mEventBroadcaster.Broadcast(new TalkingHeadLineEvent(assetBundle, bundlePath, subtitle, audioTrigger, timer, requestID));
            }
            else if (priority > mActiveTalkingHead.Priority)
            {
                StopCurrentTalkingHead(false);
                mActiveTalkingHead = line;
                KernelTimer timer = new KernelTimer(secondsTime, MilliCarbTime.Type.Real);

                //specific to LOCAL Machine Only!!!
                uint requestID = 0;

                mEventBroadcaster.Broadcast(new TalkingHeadLineEvent(assetBundle, bundlePath, subtitle, audioTrigger, timer, requestID));
            }
            else
            {
                mTalkingHeadQueue.Enqueue(line);
            }
            
            // The fields are filled after the line is placed, which is fine because the queue
            // holds a reference to the line rather than a copy.
            line.AssetTableEntry = assetBundle;
            line.BundlePath = bundlePath;
            line.Subtitle = subtitle;
            line.AudioID = WwiseShortID.TryComputeFromString(audioTrigger, WwiseShortID.Zero);
            line.SecondsTotal = secondsTime;
            line.Priority = priority;
            // One callback is queued per accepted line, whether the line plays now or waits.
            mCallbackQueue.Enqueue(new TalkingHeadCallback(callback, false));
        }

        public void Update(Real tickLength)
        {
            if (mActiveTalkingHead != null)
            {
                // Countdown in sim seconds, e.g. a 3.0 s line with 0.5 s ticks ends on the sixth
                // tick.
                mActiveTalkingHead.SecondsTotal -= tickLength;

                if (mActiveTalkingHead.SecondsTotal <= Real.Zero)
                {
                    var current = mActiveTalkingHead;

                    if (mTalkingHeadQueue.Count > 0)
                    {
                        TalkingHeadLine nextTalkingHead = mTalkingHeadQueue.Dequeue();
                        mActiveTalkingHead = nextTalkingHead;
                        KernelTimer timer = new KernelTimer(nextTalkingHead.SecondsTotal, MilliCarbTime.Type.Real);
                        
                        //specific to LOCAL Machine Only!!!
                        uint requestID = 0;
                        
                        // Queued lines store only the hashed audio ID, so its string form is what
                        // gets broadcast, not the original trigger name.
                        mEventBroadcaster.Broadcast(new TalkingHeadLineEvent(nextTalkingHead.AssetTableEntry, nextTalkingHead.BundlePath, nextTalkingHead.Subtitle, nextTalkingHead.AudioID.ToString(), timer, requestID));
                    }
                    else
                    {
                        mActiveTalkingHead = null;
                    }
                    
                    // Released after the next line is chosen, because releasing resets the pooled
                    // line's fields.
                    ReleaseTalkingHead(current, false);
                    ProcessCallbacks();
                }
            }
        }
        
        /// <summary>
        /// Stops the active line and, by default, runs every pending callback at once.
        /// </summary>
        public void Clear(bool executeCallbacks = true)
        {
            StopCurrentTalkingHead(true);
            ProcessCallbacks(executeCallbacks);
        }
        
        public void RemoveByPriority(Real priorityToRemove)
        {
            if (mActiveTalkingHead != null && mActiveTalkingHead.Priority == priorityToRemove)
            {
                StopCurrentTalkingHead(false);
                ProcessCallbacks();
            }
            else
            {
                Real[] talkingHeadPriorities = ScratchPad.NonAlloc<Real, TalkingHeadQueueTranslationSystemTag>(mTalkingHeadQueue.Count);

                // The queue is rotated once to snapshot its priorities, leaving its order
                // unchanged, because Queue has no indexed access.
                for (int i = 0; i < mTalkingHeadQueue.Count; i++)
                {
                    talkingHeadPriorities[i] = mTalkingHeadQueue.Peek().Priority;
                    mTalkingHeadQueue.Enqueue(mTalkingHeadQueue.Dequeue());
                }

                for (int i = 0; i < talkingHeadPriorities.Length; i++)
                {
                    if (talkingHeadPriorities[i] == priorityToRemove)
                    {
                        ReleaseTalkingHead(mTalkingHeadQueue.Dequeue(), false);

                        var current = mCallbackQueue.Dequeue();
                        current.Callback.Execute(false);
                    }
                    else
                    {
                        mTalkingHeadQueue.Enqueue(mTalkingHeadQueue.Dequeue());
                    }
                }
            }
        }

        private void StopCurrentTalkingHead(bool skipped)
        {
            if (mActiveTalkingHead != null)
            {
                // A broadcast with null subtitle and audio and an expired timer tells listeners to
                // take the current line down.
                mEventBroadcaster.Broadcast(new TalkingHeadLineEvent(mActiveTalkingHead.AssetTableEntry, mActiveTalkingHead.BundlePath, null, null, KernelTimer.Timeout, 0));

                ReleaseTalkingHead(mActiveTalkingHead, skipped);
            }

            mActiveTalkingHead = null;
        }

        private void ReleaseTalkingHead(TalkingHeadLine line, bool skipped)
        {
            // Clear every field before returning the line to the pool so the next Pop starts
            // empty.
            line.AssetTableEntry = null;
            line.BundlePath = null;
            line.Subtitle = null;
            line.AudioID = default;
            line.SecondsTotal = default;
            line.Priority = Real.Zero;

            mTalkingHeadPool.Release(line);
        }

        private void ProcessCallbacks(bool execute = true)
        {
            // The count is taken before dequeuing. With execute set, only the last callback can
            // report a normal finish (false) and all earlier ones report true; with execute
            // cleared, each callback gets its stored Skipped flag.
            var jitter = mCallbackQueue.Count;

            for (var i = 0; i < jitter; i++)
            {
                var current = mCallbackQueue.Dequeue();
                
                if (!execute)
                {
                    current.Callback.Execute(current.Skipped);
                    continue;
                }

                if (i == jitter - 1 && !current.Skipped)
                {
                    current.Callback.Execute(false);
                }
                else
                {
                    current.Callback.Execute(true);
                }
            }
        }

        public int GetChecksum()
        {
            if (mTalkingHeadQueue == null)
            {
                return 0;
            }

            // Hashes the head line's priority, the callback count, and each callback's pointer and
            // skipped flag in queue order.
            var checksum = mTalkingHeadQueue.Count != 0 ? Fnv1a32.Continue(new ByteView(mTalkingHeadQueue.Peek().Priority.Raw)) : 0;

            checksum = Fnv1a32.Continue((uint)mCallbackQueue.Count, checksum);

            // Each entry is dequeued and then re-enqueued, so after a full pass the callback queue
            // is back in its original order.
            for (var i = 0; i < mCallbackQueue.Count; i++)
            {
                var current = mCallbackQueue.Dequeue();

                unsafe
                {
                    checksum = Fnv1a32.Continue((uint)(current.Callback.GetPointer().Raw.ToInt64()), checksum);
                    checksum = Fnv1a32.Continue(current.Skipped ? 1u : 0u, checksum);
                }

                mCallbackQueue.Enqueue(current);
            }

            return checksum;
        }

        private struct TalkingHeadCallback
        {
            public IParameterizedActionDelegate<bool> Callback;
            public bool Skipped;

            public TalkingHeadCallback(IParameterizedActionDelegate<bool> callback, bool skipped)
            {
                Callback = callback;
                Skipped = skipped;
            }
        }

        static TalkingHeadQueue()
        {
            kTalkingHeadEventID = new WwiseShortID(0xEA103B32);
        }
    }
    
    /// <summary>
    /// Queues are keyed by their Commander, so each commander entity has at most one queue.
    /// </summary>
    public class TalkingHeadQueueCollection : KeyedCollection<Entity<Sim>, TalkingHeadQueue>
    {
        protected override Entity<Sim> GetKeyForItem(TalkingHeadQueue item)
        {
            return item.Commander;
        }
    }
}
