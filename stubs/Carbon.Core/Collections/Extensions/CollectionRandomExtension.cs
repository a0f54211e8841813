// Stands in for the absent engine: an item of a collection picked at random. The pick must be the
// same on every peer of a lock-step game, so it is drawn from the items themselves (their hashes,
// an entity's being its id), not from a random generator shared across simulations.
namespace Carbon.Core.Collections
{
    using System.Collections.Generic;

    public static class CollectionExtension
    {
        public static T GetRandomItem<T>(Collection<T> collection)
        {
            if (collection == null || collection.Count == 0)
            {
                return default;
            }
            uint seed = 2166136261;
            for (int i = 0; i < collection.Count; ++i)
            {
                seed = (seed ^ (uint)EqualityComparer<T>.Default.GetHashCode(collection[i])) * 16777619;
            }
            return collection[(int)(seed % (uint)collection.Count)];
        }
    }
}
