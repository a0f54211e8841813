// Stands in for the absent engine: base of delegates that go back to a pool of their type when released.
namespace Carbon.Core.Delegates
{
    using Carbon.Core.Pooling;

    public abstract class PooledDelegateBase<T> : IReleasable
        where T : PooledDelegateBase<T>, new()
    {
        internal static readonly StackPool<T> sPool = new StackPool<T>();

        public void Release()
        {
            OnPoolObjectReleased();
            sPool.Release((T)this);
        }

        protected abstract void OnPoolObjectReleased();
    }
}
