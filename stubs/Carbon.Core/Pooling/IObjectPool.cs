// Stands in for the absent engine: untyped pool.
namespace Carbon.Core.Pooling
{
    public interface IObjectPool
    {
    }
}
