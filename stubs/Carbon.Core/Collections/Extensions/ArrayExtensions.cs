// Stands in for the absent engine: emptiness test of an array or list that may be null.
using System.Collections.Generic;

namespace Carbon.Core.Collections.Extensions
{
    public static class ArrayExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> items) => items == null || items.Count == 0;
    }
}
