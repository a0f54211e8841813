// Stands in for the absent engine: empties a container, handing each pooled item back to its pool.
using System.Collections.Generic;

namespace Carbon.Core.Pooling
{
    public static class PoolingExtensions
    {
        public static void ReleaseAndClear<T>(this Stack<T> items) where T : class
        {
            foreach (T item in items)
            {
                (item as IReleasable)?.Release();
            }
            items.Clear();
        }

        public static void ReleaseAndClear<T>(this Queue<T> items) where T : class
        {
            foreach (T item in items)
            {
                (item as IReleasable)?.Release();
            }
            items.Clear();
        }
    }
}
