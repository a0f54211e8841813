// Stands in for the absent engine: a pool seen without its item type.
namespace Carbon.Core.Pooling
{
    public interface IObjectPool
    {
        object GetObject();
    }
}
