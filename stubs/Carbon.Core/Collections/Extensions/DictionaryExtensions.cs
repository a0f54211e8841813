// Stands in for the absent engine: iteration helpers over dictionaries.
namespace Carbon.Core.Collections.Extensions
{
    using System.Collections.Generic;

    public static class DictionaryExtensions
    {
        public readonly struct KeyIterator<TKey, TValue>
        {
            private readonly Dictionary<TKey, TValue>.KeyCollection mKeys;

            public KeyIterator(Dictionary<TKey, TValue>.KeyCollection keys)
            {
                mKeys = keys;
            }

            public Dictionary<TKey, TValue>.KeyCollection.Enumerator GetEnumerator() => mKeys.GetEnumerator();

            public static implicit operator KeyIterator<TKey, TValue>(Dictionary<TKey, TValue>.KeyCollection keys) => new KeyIterator<TKey, TValue>(keys);
        }
    }
}
