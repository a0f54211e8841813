// Stands in for the absent engine: typed pool.
namespace Carbon.Core.ObjectManagement.Pooling
{
    public interface IPool<T>
    {
        T GetObject();
        void PutObject(T item);
    }
}
