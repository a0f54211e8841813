// Stands in for the absent engine: pooled event handled inside the simulation only.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Events
{
    public abstract class SynchronousEvent<T> : EventBase where T : SynchronousEvent<T>
    {
        private static readonly Stack<T> sPool = new Stack<T>();

        protected static void InitializePool(int capacity)
        {
            while (sPool.Count < capacity)
            {
                ReturnToPool((T)Activator.CreateInstance(typeof(T), true));
            }
        }

        public static T Reserve() => Reserve(out _);

        // created is true when the pool was empty and a new event was made.
        // The pool is shared by every simulation in the process, so it is taken under a lock.
        public static T Reserve(out bool created)
        {
            T item = null;
            lock (sPool)
            {
                if (sPool.Count > 0)
                {
                    item = sPool.Pop();
                }
            }
            created = item == null;
            item ??= (T)Activator.CreateInstance(typeof(T), true);
            item.mInPool = false;
            return item;
        }

        // Events that hand themselves back in OnEventReleased (under one of the pool's names) are
        // returned once only, when Release then returns them too.
        private bool mInPool;

        internal static void ReturnToPool(T item)
        {
            lock (sPool)
            {
                if (item.mInPool)
                {
                    return;
                }
                item.mInPool = true;
                sPool.Push(item);
            }
        }

        public static T GetEvent() => Reserve();
        public static T GetPooledOrNew() => Reserve();
        public static T GetPooledObject() => Reserve();
        public static T GetObjectFromPoolOrCreateNew() => Reserve();
        public static T GetInstanceWithIdentifier(string identifier) => Reserve();

        public static bool GetEventFromPool(out T evt)
        {
            evt = Reserve();
            return true;
        }

        public void Release()
        {
            OnEventReleased();
            ReturnToPool((T)this);
        }

        // The other names the event classes use for the pool and its settings; the settings tune only
        // allocation, so they are kept but change nothing here.
        private static EventPoolAccess<T> sAccess;
        protected static EventPoolAccess<T> Pool => sAccess ??= new EventPoolAccess<T>(Reserve, ReturnToPool);
        protected static EventPoolAccess<T> s_eventPool => Pool;
        protected static EventPoolAccess<T> s_Registry => Pool;
        protected static EventPoolAccess<T> sInstances => Pool;
        protected static EventPoolAccess<T> ReservedEvents => Pool;
        protected static EventPoolAccess<T> EventPool => Pool;

        protected static T NewEvent() => Reserve();
        protected static T RequestNewEvent() => Reserve();
        protected static T TakeFromPool() => Reserve();
        protected static T GetPooledInstance() => Reserve();
        protected static T RetrievalFunction() => Reserve();
        protected static T Get() => Reserve();
        protected static T Create() => Reserve();
        protected static T GetNextSyncEvent() => Reserve();
        protected static U GetFromPool<U>() where U : T => (U)Reserve();

        protected static int AllocationThreshold { get; set; }
        protected static bool DoNotSyncWithReplays { get; set; }
        protected static bool IsStatic { get; set; }

        protected static void Expect(int count) => InitializePool(count);
        protected static void InitialiseEventPool() { }
        protected static void EnableFilterCheck() { }
        protected static void RegisterGlobalListening() { }
        protected static bool CheckCanUseCachedEvent() => true;

        // Where the event is addressed; the stand-in event system hands every event to all its handlers.
        public Dispatching.EventDispatcher EventDispatcher { get; set; }
    }
}
