// Stands in for the absent engine: the host-side registry of event types that leave the simulation; nothing is sent here.
namespace Carbon.Core.Events
{
    public sealed class ExternalEventSubsystem
    {
        public void RegisterEventType<T>() where T : EventBase
        {
        }
    }

    public static class AsynchronousEvent<T> where T : ExternalEvent<T>
    {
        public static void InitializePool(int capacity) => ExternalEvent<T>.Preallocate(capacity);
    }
}
