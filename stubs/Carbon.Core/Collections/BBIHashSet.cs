// Stands in for the absent engine: hash set iterated in insertion order.
namespace Carbon.Core.Collections
{
    public class BBIHashSet<T>
    {
    }
}
