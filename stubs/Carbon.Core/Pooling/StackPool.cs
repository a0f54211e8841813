// Stands in for the absent engine: pool that hands out and takes back objects.
namespace Carbon.Core.Pooling
{
    public class StackPool<T>
    {
    }
}
