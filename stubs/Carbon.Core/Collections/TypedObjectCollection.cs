// Stands in for the absent engine: context objects kept in the order they were added.
namespace Carbon.Core.Collections
{
    using System.Collections.Generic;

    public class TypedObjectCollection
    {
        private readonly List<object> mObjects = new List<object>();

        public void Add(object item) => mObjects.Add(item);
    }
}
