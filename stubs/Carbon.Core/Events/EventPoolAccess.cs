// Stands in for the absent engine: a view on one event type's pool, under the names the event classes use for it.
using System;
using System.Reflection;

namespace Carbon.Core.Events
{
    public sealed class EventPoolAccess<T> : Carbon.Core.ObjectManagement.Pooling.IPool<T> where T : EventBase
    {
        private readonly Func<T> mTake;
        private readonly Action<T> mPut;

        public EventPoolAccess(Func<T> take, Action<T> put)
        {
            mTake = take;
            mPut = put;
        }

        public T Reserve() => mTake();
        public T GetPooledInstance() => mTake();
        public T Get() => mTake();
        public T GetEvent() => mTake();
        public T Acquire() => mTake();
        public T Extract() => mTake();

        public T Extract(Action<T> fill)
        {
            var item = mTake();
            fill(item);
            return item;
        }
        public T Obtain() => mTake();
        public T GetObject() => mTake();
        public U GetTypedPoolable<U>() where U : T => (U)mTake();

        public void Release(T item) => mPut(item);
        public void Return(T item) => mPut(item);
        public void Ignore(T item) => mPut(item);
        public void PutObject(T item) => mPut(item);
    }

    // Reaches an event type's own pool (the Reserve of its ExternalEvent or SynchronousEvent base) from outside the class.
    public static class EventPools
    {
        public static EventPoolAccess<T> For<T>() where T : EventBase
        {
            for (var type = typeof(T); type != null; type = type.BaseType)
            {
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(ExternalEvent<>) || type.GetGenericTypeDefinition() == typeof(SynchronousEvent<>)))
                {
                    var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;
                    // The parameterless Reserve, not its generic Reserve<U> overload.
                    var reserve = Array.Find(type.GetMethods(flags), m => m.Name == "Reserve" && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0);
                    var put = type.GetMethod("ReturnToPool", flags);
                    return new EventPoolAccess<T>(() => (T)reserve.Invoke(null, null), e => put.Invoke(null, new object[] { e }));
                }
            }
            throw new InvalidOperationException(typeof(T).Name + " is not a pooled event.");
        }
    }

    public static class BasePoolManager<T> where T : EventBase
    {
        public static EventPoolAccess<T> Pool { get; } = EventPools.For<T>();
    }

    public sealed class TypedPoolable<T> where T : EventBase
    {
    }

    public static class ExternalEventOfTypeBase<T> where T : ExternalEvent<T>
    {
        public static void RegisterPoolablePool(TypedPoolable<T> poolable)
        {
        }
    }
}
