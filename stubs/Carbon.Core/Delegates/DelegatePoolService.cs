// Stands in for the absent engine: hands out pooled delegates.
namespace Carbon.Core.Delegates
{
    public class DelegatePoolService
    {
        public T GetDelegate<T>()
            where T : PooledDelegateBase<T>, new()
        {
            lock (PooledDelegateBase<T>.sPool)
            {
                return PooledDelegateBase<T>.sPool.Reserve();
            }
        }
    }
}
