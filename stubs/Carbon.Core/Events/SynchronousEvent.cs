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

        public void Release()
        {
            OnEventReleased();
            sPool.Push((T)this);
        }
    }
}
