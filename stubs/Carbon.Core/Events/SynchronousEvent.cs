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

        public static T Reserve() => Reserve(out _);

        // created is true when the pool was empty and a new event was made.
        public static T Reserve(out bool created)
        {
            created = sPool.Count == 0;
            return created ? (T)Activator.CreateInstance(typeof(T), true) : sPool.Pop();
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
            sPool.Push((T)this);
        }
    }
}
