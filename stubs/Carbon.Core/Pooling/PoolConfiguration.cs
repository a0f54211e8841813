// Stands in for the absent engine: how a type is pooled.
namespace Carbon.Core.Pooling
{
    public class PoolConfiguration
    {
    }
}
