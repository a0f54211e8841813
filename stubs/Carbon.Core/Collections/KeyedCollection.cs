// Stands in for the absent engine: list in insertion order whose items carry their own key.
namespace Carbon.Core.Collections
{
    using System.Collections.Generic;

    public abstract class KeyedCollection<TKey, TItem> : Collection<TItem>
    {
        public TItem this[TKey key]
        {
            get
            {
                int index = IndexOfKey(key);
                if (index < 0)
                {
                    throw new KeyNotFoundException(key?.ToString());
                }

                return this[index];
            }
        }

        public bool Contains(TKey key) => IndexOfKey(key) >= 0;

        public bool TryGetValue(TKey key, out TItem item)
        {
            int index = IndexOfKey(key);
            item = index >= 0 ? this[index] : default;
            return index >= 0;
        }

        public bool TryGetValueByKey(TKey key, out TItem item) => TryGetValue(key, out item);

        public TItem Find(TKey key)
        {
            TryGetValue(key, out TItem item);
            return item;
        }

        public bool Remove(TKey key)
        {
            int index = IndexOfKey(key);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        protected abstract TKey GetKeyForItem(TItem item);

        private int IndexOfKey(TKey key)
        {
            EqualityComparer<TKey> comparer = EqualityComparer<TKey>.Default;
            for (int i = 0; i < Count; ++i)
            {
                if (comparer.Equals(GetKeyForItem(this[i]), key))
                {
                    return i;
                }
            }

            return -1;
        }

        public Collection<TItem> Collection => this;
    }
}
