// Stands in for the absent engine: a handler subscribed to the host's queue; consumers of the same handler are equal.
namespace Carbon.Core.Events
{
    public sealed class EventConsumer<T> where T : EventBase
    {
        public EventConsumer(EventHandler<T> handler)
        {
            Handler = handler;
        }

        public EventHandler<T> Handler { get; }

        public override bool Equals(object obj) => obj is EventConsumer<T> other && Equals(Handler, other.Handler);
        public override int GetHashCode() => Handler == null ? 0 : Handler.GetHashCode();
    }
}
