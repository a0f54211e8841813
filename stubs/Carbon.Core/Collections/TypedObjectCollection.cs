// Stands in for the absent engine: objects looked up by their type.
namespace Carbon.Core.Collections
{
    public class TypedObjectCollection
    {
    }
}
