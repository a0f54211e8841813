// Stands in for the absent engine: queries over a Collection that need its item type.
namespace Carbon.Core.Collections.Extensions
{
    public static class CollectionQueryExtensions
    {
        // The only item; default when there are none or several.
        public static T Single<T>(this Collection<T> collection) => collection.Count == 1 ? collection[0] : default;
    }
}
