// Stands in for the absent engine: the shared pool of a pooled type.
namespace Carbon.Core.Pooling
{
    public static class PoolingHelper
    {
        public static StackPool<T> RequestPool<T>() where T : class, new() => StackPool<T>.Shared;
    }
}
