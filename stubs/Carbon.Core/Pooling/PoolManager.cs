// Stands in for the absent engine: pools by object type.
namespace Carbon.Core.Pooling
{
    public class PoolManager
    {
    }
}
