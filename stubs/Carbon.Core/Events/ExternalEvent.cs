// Stands in for the absent engine: pooled event that also leaves the simulation (to the host's queue), so it can be cloned.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Events
{
    public abstract class ExternalEvent<T> : EventBase where T : ExternalEvent<T>
    {
        private static readonly Stack<T> sPool = new Stack<T>();

        protected static void InitializePool(int capacity)
        {
            while (sPool.Count < capacity)
            {
                sPool.Push((T)Activator.CreateInstance(typeof(T), true));
            }
        }

        public static T Reserve()
        {
            return sPool.Count > 0 ? sPool.Pop() : (T)Activator.CreateInstance(typeof(T), true);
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
            sPool.Push((T)this);
        }

        // Set per event type by events that only inform the host; replays then leave them out.
        protected static bool DoNotSyncWithReplays { get; set; }

        public static T Get() => Reserve();
    }
}
