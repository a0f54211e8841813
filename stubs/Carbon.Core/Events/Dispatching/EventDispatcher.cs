// Stands in for the absent engine: the address of an event (one entity); kept only, every handler still sees the event.
using Carbon.Core.Entities;

namespace Carbon.Core.Events.Dispatching
{
    public abstract class EventDispatcher
    {
    }

    public sealed class EventDispatcher<TEntity> : EventDispatcher where TEntity : EntityType
    {
        public readonly Entity<TEntity> Entity;

        public EventDispatcher(Entity<TEntity> entity)
        {
            Entity = entity;
        }
    }
}
