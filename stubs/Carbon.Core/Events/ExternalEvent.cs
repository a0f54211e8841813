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

        public virtual T Clone()
        {
            return (T)MemberwiseClone();
        }

        public void Release()
        {
            OnEventReleased();
            sPool.Push((T)this);
        }
    }
}
