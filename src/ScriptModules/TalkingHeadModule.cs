/*
 * Queues talking-head lines per commander and shows them one at a time, each for a set number of
 * seconds. TalkingHeadModule creates a TalkingHeadQueue for a commander on that commander's first
 * line, keys it in TalkingHeadQueueCollection by the commander, and on each update counts every
 * queue down by one tick's length. A queue takes pooled TalkingHeadLine objects, posts show and
 * hide events through the entity process, and keeps one callback per line in a separate queue; it
 * runs those callbacks as lines end, are cleared or are removed. All queues of the module share
 * the same line pool, and the queues' checksums are folded into the module checksum.
 */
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
using Carbon.Core.Services;
using Carbon.Attributes;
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
        /// Starting capacity of both queues, and also of the pool that the module shares among all
        /// commanders.
        /// </summary>
        public const int kTalkingHeadQueueCapacity = 20;
        private static readonly WwiseShortID kTalkingHeadEventID;

        private Entity<Sim> mOwnerEntity;
        /// <summary>
        /// Shared pool owned by the module; a queue pops lines from it and returns each one through
        /// ReleaseTalkingHead.
        /// </summary>
        private StackPool<TalkingHeadLine> mTalkingHeadPool;
        /// <summary>
        /// Lines waiting behind the active one, in arrival order.
        /// </summary>
        private Queue<TalkingHeadLine> mTalkingHeadQueue;
        /// <summary>
        /// The line currently displayed, or null when nothing is showing; only this line's time is
        /// counted down.
        /// </summary>
        private TalkingHeadLine mActiveTalkingHead;
        /// <summary>
        /// Holds one entry per enqueued line, in enqueue order; ProcessCallbacks and
        /// RemoveByPriority take entries from its head.
        /// </summary>
        private Queue<TalkingHeadCallback> mCallbackQueue;
        private IEventBroadcaster mEventBroadcaster;
        
        public Entity<Sim> Commander { get; private set; }

        /// <summary>
        /// Must run before Enqueue, Update or Clear, because it creates both queues and sets the
        /// Commander that the collection uses as its key.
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
            // When the pool is drained, the line is dropped with a recoverable error; no callback
            // is queued for it, so its onFinished never runs.
            if (!mTalkingHeadPool.TryPop(out TalkingHeadLine line))
            {
                string error = $"Unable to add TalkingHeadLine for commander: {Commander.Id}.";
                Errors.Recoverable(CarbonErrorCodes.ObjectPoolExhausted, error);
                return;
            }

            // A line shows at once when no line is active, or when its priority is strictly higher
            // than the active line's; an equal priority waits. For example, with an active line of
            // 5, a new 5 is queued and a new 6 replaces it.
            if (mActiveTalkingHead == null)
            {
                mActiveTalkingHead = line;

                //specific to LOCAL Machine Only!!!
                uint requestID = 0;
                
                mEventBroadcaster.Post(ShowTalkingHeadEvent.GetEvent(Commander, GetAvatar(assetBundle, bundlePath), subtitle));
            }
            else if (priority > mActiveTalkingHead.Priority)
            {
                // The displaced line is hidden and returned to the pool, not requeued; its
                // callback stays in the callback queue.
                StopCurrentTalkingHead(false);
                mActiveTalkingHead = line;

                //specific to LOCAL Machine Only!!!
                uint requestID = 0;

                mEventBroadcaster.Post(ShowTalkingHeadEvent.GetEvent(Commander, GetAvatar(assetBundle, bundlePath), subtitle));
            }
            else
            {
                mTalkingHeadQueue.Enqueue(line);
            }
            
            // The line's fields are filled after the branches; the show events above read the
            // arguments directly, so they do not depend on this order.
            line.Avatar = GetAvatar(assetBundle, bundlePath);
            line.Subtitle = subtitle;
            line.AudioTrigger = audioTrigger;
            line.RemainingDisplayTime = secondsTime;
            line.Priority = priority;
            // Every line that got past the pool check queues a callback with Skipped false,
            // whichever branch it took.
            mCallbackQueue.Enqueue(new TalkingHeadCallback(callback, false));
        }

        public void Update(Real tickLength)
        {
            if (mActiveTalkingHead != null)
            {
                // The whole tick is subtracted, so a line ends on the first update that brings its
                // time to zero or below; leftover time does not carry over to the next line.
                mActiveTalkingHead.RemainingDisplayTime -= tickLength;

                if (mActiveTalkingHead.RemainingDisplayTime <= Real.Zero)
                {
                    var current = mActiveTalkingHead;

                    if (mTalkingHeadQueue.Count > 0)
                    {
                        TalkingHeadLine nextTalkingHead = mTalkingHeadQueue.Dequeue();
                        mActiveTalkingHead = nextTalkingHead;
                        
                        //specific to LOCAL Machine Only!!!
                        uint requestID = 0;
                        
                        mEventBroadcaster.Post(ShowTalkingHeadEvent.GetEvent(Commander, nextTalkingHead.Avatar, nextTalkingHead.Subtitle));
                    }
                    else
                    {
                        mActiveTalkingHead = null;
                    }
                    
                    // The finished line goes back to the pool only after the next line, if there
                    // is one, has been shown.
                    ReleaseTalkingHead(current, false);
                    // keep counts the lines still showing or waiting, so only older callbacks run.
                    // With two callbacks queued and one line promoted, keep is 0 + 1 = 1 and
                    // jitter is 1, so the finished line's callback runs with false.
                    ProcessCallbacks(true, mTalkingHeadQueue.Count + (mActiveTalkingHead != null ? 1 : 0));
                }
            }
        }
        
        /// <summary>
        /// Hides and releases the active line, then runs every queued callback; with
        /// executeCallbacks false, each callback runs with its stored Skipped flag instead of the
        /// true/false split.
        /// </summary>
        public void Clear(bool executeCallbacks = true)
        {
            StopCurrentTalkingHead(true);
            ProcessCallbacks(executeCallbacks);
        }
        
        public void RemoveByPriority(Real priorityToRemove)
        {
            // An active line with exactly the given priority is taken down, and ProcessCallbacks
            // with keep 0 then runs every queued callback, including those of waiting lines.
            if (mActiveTalkingHead != null && mActiveTalkingHead.Priority == priorityToRemove)
            {
                StopCurrentTalkingHead(false);
                ProcessCallbacks();
            }
            else
            {
                // The first pass rotates the queue once through, recording priorities in order and
                // leaving the queue as it was. The second pass rotates again and releases the
                // matches. For example, priorities 1, 2, 1 with 1 removed leaves only the line
                // with priority 2.
                Real[] talkingHeadPriorities = new Real[mTalkingHeadQueue.Count];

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

                        // Each removed line runs the callback at the head of the callback queue,
                        // with false.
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
                // Listeners take the current line down.
                mEventBroadcaster.Post(HideTalkingHeadEvent.GetEvent(Commander));

                ReleaseTalkingHead(mActiveTalkingHead, skipped);
            }

            mActiveTalkingHead = null;
        }

        private void ReleaseTalkingHead(TalkingHeadLine line, bool skipped)
        {
            line.Avatar = null;
            line.Subtitle = null;
            line.AudioTrigger = null;
            line.RemainingDisplayTime = default;
            line.Priority = Real.Zero;

            mTalkingHeadPool.Release(line);
        }

        private void ProcessCallbacks(bool execute = true, int keep = 0)
        {
            // The count is taken before dequeuing. With execute set, only the last callback can
            // report a normal finish (false) and all earlier ones report true; with execute
            // cleared, each callback gets its stored Skipped flag.
            // The last keep callbacks, those of the lines still showing or waiting, stay queued.
            var jitter = mCallbackQueue.Count - keep;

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
            // Returns zero until Reserve has created the queues.
            if (mTalkingHeadQueue == null)
            {
                return 0;
            }

            // Folds in the raw bits of the first waiting line's priority, then the callback count.
            var checksum = mTalkingHeadQueue.Count != 0 ? Fnv1a32.Continue(new ByteView(mTalkingHeadQueue.Peek().Priority.Raw)) : 0;

            checksum = Fnv1a32.Continue((uint)mCallbackQueue.Count, checksum);

            // A full rotation reads every callback's hash and Skipped flag in order and leaves the
            // queue as it was, so the checksum depends on each delegate's GetHashCode.
            for (var i = 0; i < mCallbackQueue.Count; i++)
            {
                var current = mCallbackQueue.Dequeue();

                unsafe
                {
                    checksum = Fnv1a32.Continue((uint)current.Callback.GetHashCode(), checksum);
                    checksum = Fnv1a32.Continue(current.Skipped ? 1u : 0u, checksum);
                }

                mCallbackQueue.Enqueue(current);
            }

            return checksum;
        }

        /// <summary>
        /// Ends the queue with its owner: every line goes back to the pool and the pending
        /// callbacks are dropped without running; nothing is broadcast.
        /// </summary>
        public void Release()
        {
            if (mActiveTalkingHead != null)
            {
                ReleaseTalkingHead(mActiveTalkingHead, true);
                mActiveTalkingHead = null;
            }
            while (mTalkingHeadQueue.Count > 0)
            {
                ReleaseTalkingHead(mTalkingHeadQueue.Dequeue(), true);
            }
            mCallbackQueue.Clear();
        }

        /// <summary>
        /// The portrait of a line: the bundle path within the asset table entry.
        /// </summary>
        private static StreamableAssetDescriptor GetAvatar(string assetBundle, string bundlePath)
        {
            return new StreamableAssetDescriptor { Path = assetBundle + "/" + bundlePath };
        }

        /// <summary>
        /// Pairs a line's completion delegate with its Skipped flag; Enqueue always stores false.
        /// </summary>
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
    
    public class TalkingHeadQueueCollection : KeyedCollection<Entity<Sim>, TalkingHeadQueue>
    {
        /// <summary>
        /// Each queue is found by its commander, so there is one queue per commander, and Commander
        /// must be set before Add.
        /// </summary>
        protected override Entity<Sim> GetKeyForItem(TalkingHeadQueue item)
        {
            return item.Commander;
        }
    }

    /// <summary>
    /// Lua-facing "talkingheads" module: a script shows a commander's talking heads through the
    /// commander's queue (made on its first line), which the module counts down each frame.
    /// </summary>
    public class TalkingHeadModule : Module, IUpdateableModule, IUse<EntityProcess<Sim, SimCreationPayload>>, IUse<IFrameController>
    {
        private const string kModuleName = "talkingheads";
        private readonly Name kModuleLabel = Name.FromString("TalkingHeadModule");

        /// <summary>
        /// Per-commander queues, created in ShowTalkingHead and not removed until Shutdown.
        /// </summary>
        private readonly TalkingHeadQueueCollection mQueues = new TalkingHeadQueueCollection();
        /// <summary>
        /// Source of the pooled wrappers that turn Lua closures into line callbacks.
        /// </summary>
        private readonly DelegatePoolService mDelegates = new DelegatePoolService();
        private StackPool<TalkingHeadLine> mTalkingHeadPool;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private IFrameController mFrameController;

        public override string ModuleName
        {
            get { return kModuleName; }
        }

        /// <summary>
        /// The lines come from one pool of the module, sized for a full queue.
        /// </summary>
        public override void Initialize()
        {
            mTalkingHeadPool = new StackPool<TalkingHeadLine>(TalkingHeadQueue.kTalkingHeadQueueCapacity);
        }

        public override void Shutdown()
        {
            // Each queue returns its lines to the pool and drops its callbacks before the
            // collection is emptied.
            foreach (TalkingHeadQueue queue in mQueues)
            {
                queue.Release();
            }
            mQueues.Clear();
            base.Shutdown();
        }

        /// <summary>
        /// Shows the line to the commander's player for the given seconds, or queues it behind
        /// the current line of equal or higher priority; onFinished hears whether it was skipped.
        /// </summary>
        [LuaExport]
        public void ShowTalkingHead(Entity<Sim> commander, string assetBundle, string bundlePath, string subtitle, string audioTrigger, Real seconds, Real priority, LuaClosure onFinished)
        {
            if (!mQueues.TryGetValue(commander, out TalkingHeadQueue queue))
            {
                queue = new TalkingHeadQueue();
                // The entity process serves as the event broadcaster; Reserve must come before Add
                // because the collection keys on Commander.
                queue.Reserve(mTalkingHeadPool, mEntityProcess, commander);
                mQueues.Add(queue);
            }

            // A line shown without a callback still takes its place in the callback queue.
            IParameterizedActionDelegate<bool> callback = onFinished != null
                ? mDelegates.GetDelegate<Delegates.LuaParameterizedActionDelegate<bool>>().Initialize(onFinished, mLuaEnv)
                : NoCallback.Instance;
            // The arguments are reordered here: the queue takes the callback before the priority.
            queue.Enqueue(assetBundle, bundlePath, subtitle, audioTrigger, seconds, callback, priority);
        }

        /// <summary>
        /// Takes the commander's current line down; every pending line's callback runs at once.
        /// </summary>
        [LuaExport]
        public void ClearTalkingHeads(Entity<Sim> commander)
        {
            if (mQueues.TryGetValue(commander, out TalkingHeadQueue queue))
            {
                queue.Clear();
            }
        }

        void IUpdateableModule.Update()
        {
            // One tick's length in seconds: at 20 ticks per second, each update takes about 0.05
            // from a line, so a 3-second line lasts about 60 updates.
            Real tickLength = Real.One / mFrameController.TicksPerSecond;
            foreach (TalkingHeadQueue queue in mQueues)
            {
                queue.Update(tickLength);
            }
        }

        Name IUpdateableModule.GetLabel()
        {
            return kModuleLabel;
        }

        int IUpdateableModule.GetChecksum()
        {
            int checksum = 0;
            // Folds in each queue's checksum in the collection's iteration order.
            foreach (TalkingHeadQueue queue in mQueues)
            {
                checksum = Fnv1a32.Continue((uint)queue.GetChecksum(), checksum);
            }
            return checksum;
        }

        void IUse<EntityProcess<Sim, SimCreationPayload>>.Bind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = service;
        }

        void IUse<EntityProcess<Sim, SimCreationPayload>>.Unbind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = null;
        }

        void IUse<IFrameController>.Bind(IFrameController service)
        {
            mFrameController = service;
        }

        void IUse<IFrameController>.Unbind(IFrameController service)
        {
            mFrameController = null;
        }

        /// <summary>
        /// Used when onFinished is nil; its Execute ignores the flag.
        /// </summary>
        private sealed class NoCallback : IParameterizedActionDelegate<bool>
        {
            public static readonly NoCallback Instance = new NoCallback();

            public void Execute(bool skipped)
            {
            }

            // The same on every peer, as the queue's checksum takes it.
            public override int GetHashCode()
            {
                return 0;
            }
        }
    }
}
