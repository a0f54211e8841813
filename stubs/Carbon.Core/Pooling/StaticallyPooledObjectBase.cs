// Stands in for the absent engine: base of objects kept in one static pool per type.
namespace Carbon.Core.Pooling
{
    public abstract class StaticallyPooledObjectBase<T> : IReleasable
        where T : StaticallyPooledObjectBase<T>, new()
    {
        private static readonly StackPool<T> sPool = new StackPool<T>();

        public static T Reserve() => sPool.Reserve();

        public void Release()
        {
            OnReturnToPool();
            sPool.Release((T)this);
        }

        protected abstract void OnReturnToPool();
    }
}
