// Stands in for the absent engine: hash set with dense indices, iterated in insertion order.
namespace Carbon.Core.Collections
{
    public class SELRENEXHashSet<T>
    {
    }
}
