// Stands in for the absent engine: the names under which processors register their event handlers.
namespace Carbon.Core.Events
{
    public static class EventRegistrationExtensions
    {
        public static void AddCallback<T>(this IEventReceiver receiver, EventHandler<T> handler) where T : EventBase => receiver.AddHandler(handler);

        public static void RemoveCallback<T>(this IEventReceiver receiver, EventHandler<T> handler) where T : EventBase => receiver.RemoveHandler(handler);

        public static void OnEvent<T>(this IEventReceiver receiver, EventHandler<T> handler) where T : EventBase => receiver.AddHandler(handler);
    }
}
