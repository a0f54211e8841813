// Stands in for the absent engine: base of all events, and the handler delegate.
namespace Carbon.Core.Events
{
    public delegate void EventHandler<T>(T evt) where T : EventBase;

    public abstract class EventBase
    {
        public virtual bool IsRuntimeEvent => true;

        // False for events that stay out of the lock-step event checksum.
        public virtual bool IsCheckSum => true;

        protected virtual void OnEventReleased()
        {
        }

        // Set by events when handed out of their pool.
        public bool IsAlive { get; set; }

        // The base keeps no per-event state here, so there is nothing to clear.
        public void Clear()
        {
        }
    }
}
