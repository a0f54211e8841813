// Stands in for the absent engine: pooled event that also leaves the simulation (to the host's queue), so it can be cloned.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Events
{
    public abstract class ExternalEvent<T> : EventBase where T : ExternalEvent<T>
    {
        private static readonly Stack<T> sFree = new Stack<T>();

        protected static void InitializePool(int capacity)
        {
            while (sFree.Count < capacity)
            {
                ReturnToPool((T)Activator.CreateInstance(typeof(T), true));
            }
        }

        // The pool is shared by every simulation in the process, so it is taken under a lock.
        public static T Reserve()
        {
            T item;
            lock (sFree)
            {
                item = sFree.Count > 0 ? sFree.Pop() : null;
            }
            item ??= (T)Activator.CreateInstance(typeof(T), true);
            item.mInPool = false;
            return item;
        }

        // Events that hand themselves back in OnEventReleased (under one of the pool's names) are
        // returned once only, when Release then returns them too.
        private bool mInPool;

        internal static void ReturnToPool(T item)
        {
            lock (sFree)
            {
                if (item.mInPool)
                {
                    return;
                }
                item.mInPool = true;
                sFree.Push(item);
            }
        }

        public static U Reserve<U>() where U : T => (U)Reserve();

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

        public static T GetNextEvent() => Reserve();

        public static T New() => Reserve();

        // Addresses the event to every named receiver on the host side; the stand-in host has one queue.
        public void TargetAllNamedReceivers()
        {
        }

        public virtual T Clone()
        {
            return (T)MemberwiseClone();
        }

        // The base class keeps no per-event state here, so a clone has nothing more to copy.
        protected void CopyBaseParametersFrom(T source)
        {
        }

        protected T CloneTo(T clone)
        {
            clone.CopyBaseParametersFrom((T)this);
            return clone;
        }

        public void Release()
        {
            OnEventReleased();
            ReturnToPool((T)this);
        }

        public static T Get() => Reserve();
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
        protected static T Create() => Reserve();
        protected static U GetFromPool<U>() where U : T => (U)Reserve();

        protected static int AllocationThreshold { get; set; }
        // Set per event type by events that only inform the host; replays then leave them out.
        protected static bool DoNotSyncWithReplays { get; set; }
        protected static bool IsStatic { get; set; }
        // The pool kind an event type picks; its events come from the free stack above either way.
        protected static Carbon.Core.Pooling.ObjectPool<T> sPool { get; set; }
        protected static Carbon.Core.Pooling.ObjectPoolingHint DefaultObjectPoolingHint { get; set; }
        protected static Carbon.Core.Pooling.DefaultObjectPreallocationCountHint DefaultObjectPreallocationCount { get; set; }
        protected static Carbon.Core.Pooling.MaximumPoolObjectsHint DefaultMaximumPoolObjectsHint { get; set; }
        protected static Carbon.Core.Pooling.EnableObjectPoolAutoSizingHint DefaultEnableObjectPoolAutoSizingHint { get; set; }

        protected static void Expect(int count) => InitializePool(count);
        internal static void Preallocate(int capacity) => InitializePool(capacity);
        protected static void InitialiseEventPool() { }
        protected static void RegisterPoolablePool(TypedPoolable<T> poolable) { }
        protected static void EnableFilterCheck() { }
        protected static void RegisterGlobalListening() { }
        protected static bool CheckCanUseCachedEvent() => true;

        protected U Clone<U>() where U : T => (U)CloneTo(Reserve());
        protected void CopyRoomMapEvent(T source) => CopyBaseParametersFrom(source);
        protected static void InitializeEventPool(int capacity) => InitializePool(capacity);
    
        protected static T ReserveInternal() => Reserve();
        protected static T Instance { get; set; }

        // Drops the pooled instances; handed to DisposableResourceTracker by events that register.
        protected static void Release_Internal()
        {
            lock (sFree)
            {
                sFree.Clear();
            }
        }
    }
}
