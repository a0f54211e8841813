// Stands in for the absent engine: a view on one event type's pool, under the names the event classes use for it.
using System;

namespace Carbon.Core.Events
{
    public sealed class EventPoolAccess<T> where T : EventBase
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
        public T Obtain() => mTake();
        public T GetObject() => mTake();
        public U GetTypedPoolable<U>() where U : T => (U)mTake();

        public void Release(T item) => mPut(item);
        public void Return(T item) => mPut(item);
        public void Ignore(T item) => mPut(item);
        public void PutObject(T item) => mPut(item);
    }
}
