// Stands in for the absent engine: static pool names some event classes reserve from; they reach the event type's own pool.
using Carbon.Core.Events;

namespace Carbon.Core.Pooling
{
    public static class Pool<T> where T : EventBase
    {
        public static T Reserve() => BasePoolManager<T>.Pool.Reserve();
    }

    public static class CarbonPool<T> where T : EventBase
    {
        public static T Reserve() => BasePoolManager<T>.Pool.Reserve();
    }
}
