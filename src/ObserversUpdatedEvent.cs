/*
 * Wraps a collection of observer sight changes in an external event so listeners can receive them
 * as one batch. The event holds a reference to the caller's collection and never copies it.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ObserversUpdatedEvent : ExternalEvent<ObserversUpdatedEvent>
    {
        #region Internals

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ObserversUpdatedEvent GetEvent(Collection<ObserverUpdate> updates)
        {
            var pooledEvent = ExternalEvent<ObserversUpdatedEvent>.GetEvent();
            // The caller's collection is stored as it is, so later changes to that collection show
            // through the event.
            pooledEvent.Updates = updates;
            return pooledEvent;
        }

        #endregion

        #region ObserversUpdatedEvent Overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ObserversUpdatedEvent Clone()
        {
            // The clone shares the same Updates collection reference and does not copy its
            // entries.
            return GetEvent(Updates);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Only the event's reference is dropped, and the collection itself is left unchanged.
            Updates = null;
        }

        #endregion

        #region Properties

        public Collection<ObserverUpdate> Updates
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        #endregion
    }
}
