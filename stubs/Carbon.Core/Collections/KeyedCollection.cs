// Stands in for the absent engine: list whose items carry their own key.
namespace Carbon.Core.Collections
{
    public abstract class KeyedCollection<TKey, TItem>
    {
        protected abstract TKey GetKeyForItem(TItem item);
    }
}
