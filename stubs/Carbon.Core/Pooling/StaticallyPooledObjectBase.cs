// Stands in for the absent engine: base of objects kept in one static pool per type.
namespace Carbon.Core.Pooling
{
    public abstract class StaticallyPooledObjectBase<T>
    {
    }
}
