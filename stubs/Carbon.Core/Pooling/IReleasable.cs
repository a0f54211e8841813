// Stands in for the absent engine: an object that can go back to its pool.
namespace Carbon.Core.Pooling
{
    public interface IReleasable
    {
        void Release();
    }
}
