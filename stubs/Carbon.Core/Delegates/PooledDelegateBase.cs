// Stands in for the absent engine: base of delegates that go back to a pool of their type when released.
namespace Carbon.Core.Delegates
{
    using Carbon.Core.Pooling;

    public abstract class PooledDelegateBase<T> : IReleasable
        where T : PooledDelegateBase<T>, new()
    {
        internal static readonly StackPool<T> sPool = new StackPool<T>();

        // The pool is shared by every simulation in the process, so it is used under a lock.
        public void Release()
        {
            OnPoolObjectReleased();
            lock (sPool)
            {
                sPool.Release((T)this);
            }
        }

        protected abstract void OnPoolObjectReleased();
    }
}
