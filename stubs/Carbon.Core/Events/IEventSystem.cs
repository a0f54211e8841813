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

        // The other spellings callers use forward to Post, AddHandler and RemoveHandler.
        void BroadcastEvent(EventBase evt) => Post(evt);
        void Subscribe<T>(EventHandler<T> handler) where T : EventBase => AddHandler(handler);
        void Unsubscribe<T>(EventHandler<T> handler) where T : EventBase => RemoveHandler(handler);
        void Broadcast(EventBase evt) => Post(evt);
        void Publish(EventBase evt) => Post(evt);
        void Subscribe<T>(EventConsumer<T> consumer) where T : EventBase => AddHandler(consumer.Handler);
        void Unsubscribe<T>(EventConsumer<T> consumer) where T : EventBase => RemoveHandler(consumer.Handler);
        void Enqueue(EventBase evt) => Post(evt);
        void AddEvent(EventBase evt) => Post(evt);
        void Send(EventBase evt) => Post(evt);
        void TriggerEvent(EventBase evt) => Post(evt);
        void SendEvent(EventBase evt) => Post(evt);
        void AddListener<T>(EventHandler<T> handler) where T : EventBase => AddHandler(handler);
        void RemoveListener<T>(EventHandler<T> handler) where T : EventBase => RemoveHandler(handler);
        void Broadcast(DomainID domain, EventBase evt) => Post(evt);
    }

    public interface IEventSystem : IEventBroadcaster
    {
        void SendQueuedPooledEvent(EventBase evt) => Post(evt);
        void SubscribeTo<T>(EventHandler<T> handler) where T : EventBase => AddHandler(handler);
        void UnsubscribeFrom<T>(EventHandler<T> handler) where T : EventBase => RemoveHandler(handler);
        void UnsubscribeEvent<T>(EventHandler<T> handler) where T : EventBase => RemoveHandler(handler);
    }

    // An event system whose posts are checksummed for the lock-step consistency check.
    public interface IConsistencyCheckedEventSystem : IEventSystem
    {
        // Every event posted so far, by type, in posting order.
        Checksum EventChecksum { get; }
    }

    // The host's queue of events leaving the simulation.
    public interface IAsynchronousEventSystem
    {
        void Post(EventBase evt);
        void Process(Func<EventBase, bool> filter);
        void Subscribe<T>(EventConsumer<T> consumer) where T : EventBase;
        void Unsubscribe<T>(EventConsumer<T> consumer) where T : EventBase;

        void AddHandler<T>(EventHandler<T> handler) where T : EventBase => Subscribe(new EventConsumer<T>(handler));
        void RemoveHandler<T>(EventHandler<T> handler) where T : EventBase => Unsubscribe(new EventConsumer<T>(handler));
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
