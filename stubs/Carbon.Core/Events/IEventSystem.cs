// Stands in for the absent engine: the event system interfaces.
using System;

namespace Carbon.Core.Events
{
    public interface IEventReceiver
    {
        void AddHandler<T>(EventHandler<T> handler) where T : EventBase;
        void RemoveHandler<T>(EventHandler<T> handler) where T : EventBase;
        void RemoveAllHandlers();
    }

    public interface IEventBroadcaster : IEventReceiver
    {
        void Post(EventBase evt);

        void BroadcastEvent(EventBase evt) => Post(evt);
        void Subscribe<T>(EventHandler<T> handler) where T : EventBase => AddHandler(handler);
        void Unsubscribe<T>(EventHandler<T> handler) where T : EventBase => RemoveHandler(handler);
    }

    public interface IEventSystem : IEventBroadcaster
    {
    }

    // An event system whose posts are checksummed for the lock-step consistency check.
    public interface IConsistencyCheckedEventSystem : IEventSystem
    {
    }

    // The host's queue of events leaving the simulation.
    public interface IAsynchronousEventSystem
    {
        void Post(EventBase evt);
        void Process(Func<EventBase, bool> filter);
        void Subscribe<T>(EventConsumer<T> consumer) where T : EventBase;
        void Unsubscribe<T>(EventConsumer<T> consumer) where T : EventBase;
    }

    public interface IComponentAttachedEvent<TEntity> where TEntity : Carbon.Core.Entities.EntityType
    {
        Carbon.Core.Entities.Entity<TEntity> AttachedToEntity { get; }
    }

    public interface IEventTrigger<TEventID>
    {
        TEventID EventID { get; }
    }
}
