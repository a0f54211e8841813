// Stands in for the absent engine: base of delegates kept in a pool.
namespace Carbon.Core.Delegates
{
    public abstract class PooledDelegateBase<T>
    {
    }
}
