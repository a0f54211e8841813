// Stands in for the absent engine: the objects a database query yields, gathered in a collection.
using System.Collections.Generic;
using Carbon.Core.Collections;

namespace Carbon.Attributes
{
    public static class EnumerableConversions
    {
        public static Collection<T> ToCollection<T>(this IEnumerable<T> items)
        {
            var collection = new Collection<T>();
            collection.AddRange(items);
            return collection;
        }
    }
}
