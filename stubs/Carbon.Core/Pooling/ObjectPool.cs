// Stands in for the absent engine: shared pool per type.
namespace Carbon.Core.Pooling
{
    public class ObjectPool<T>
    {
    }
}
