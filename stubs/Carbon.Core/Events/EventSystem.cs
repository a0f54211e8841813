// Stands in for the absent engine: event dispatch. Posting an event calls the handlers added for its exact type,
// in the order they were added; handlers added or removed during a dispatch take effect from the next post.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Events
{
    public abstract class EventSystem : IEventSystem
    {
        private readonly Dictionary<Type, List<(Delegate Key, Action<EventBase> Call)>> mHandlers = new Dictionary<Type, List<(Delegate, Action<EventBase>)>>();

        public virtual void Post(EventBase evt)
        {
            if (evt == null)
            {
                throw new ArgumentNullException(nameof(evt));
            }
            // The handler lists are read under a lock, since the host adds handlers from its own
            // thread while the simulation posts; the handlers run outside it.
            (Delegate Key, Action<EventBase> Call)[] snapshot;
            lock (mHandlers)
            {
                if (!mHandlers.TryGetValue(evt.GetType(), out var handlers) || handlers.Count == 0)
                {
                    return;
                }
                snapshot = handlers.ToArray();
            }
            foreach (var handler in snapshot)
            {
                handler.Call(evt);
            }
        }

        public virtual void AddHandler<T>(EventHandler<T> handler) where T : EventBase
        {
            lock (mHandlers)
            {
                if (!mHandlers.TryGetValue(typeof(T), out var handlers))
                {
                    mHandlers[typeof(T)] = handlers = new List<(Delegate, Action<EventBase>)>();
                }
                handlers.Add((handler, evt => handler((T)evt)));
            }
        }

        public virtual void RemoveHandler<T>(EventHandler<T> handler) where T : EventBase
        {
            lock (mHandlers)
            {
                if (mHandlers.TryGetValue(typeof(T), out var handlers))
                {
                    var index = handlers.FindIndex(entry => Equals(entry.Key, handler));
                    if (index >= 0)
                    {
                        handlers.RemoveAt(index);
                    }
                }
            }
        }

        public virtual void RemoveAllHandlers()
        {
            lock (mHandlers)
            {
                mHandlers.Clear();
            }
        }
    }

    public class SynchronousEventSystem : EventSystem
    {
    }

    // One lock around every call, for an event system that other threads post to.
    public sealed class ThreadSafeEventSystem : EventSystem, IConsistencyCheckedEventSystem
    {
        private readonly object mLock = new object();
        private readonly Checksum mChecksum = new Checksum();

        public Checksum EventChecksum => mChecksum;

        public override void Post(EventBase evt)
        {
            lock (mLock)
            {
                mChecksum.Accumulate(evt);
                base.Post(evt);
            }
        }

        public override void AddHandler<T>(EventHandler<T> handler)
        {
            lock (mLock)
            {
                base.AddHandler(handler);
            }
        }

        public override void RemoveHandler<T>(EventHandler<T> handler)
        {
            lock (mLock)
            {
                base.RemoveHandler(handler);
            }
        }

        public override void RemoveAllHandlers()
        {
            lock (mLock)
            {
                base.RemoveAllHandlers();
            }
        }
    }
}
