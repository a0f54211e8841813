/*
 * Declares five tactical map event types that differ mostly by type alone, so a listener tells
 * them apart by which type arrives. The close event is the only one with data, a flag about
 * focusing on the mouse position.
 */
using Carbon.Core.Pipeline;
using Carbon.Core.Events;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public class TacticalMapClosedEvent : ExternalEvent<TacticalMapClosedEvent>
    {
        private const int kExpectedMapClosedEvents = 1;
    }

    public class TacticalMapCloseEvent : ExternalEvent<TacticalMapCloseEvent>
    {
        private const int kExpectedMapClosedEvents = 1;

        /// <summary>
        /// This flag has a private setter and no factory in this class fills it.
        /// </summary>
        public bool FocusOnMousePosition { get; private set; }
    }

    public class TacticalMapDisableEvent : ExternalEvent<TacticalMapDisableEvent>
    {
        private const int kExpectedMapClosedEvents = 1;
    }

    public class TacticalMapOpenedEvent : ExternalEvent<TacticalMapOpenedEvent>
    {
        private const int kExpectedMapOpenedEvents = 1;
    }

    public class TacticalMapOpenEvent : ExternalEvent<TacticalMapOpenEvent>
    {
        private const int kExpectedMapOpenedEvents = 1;
    }
}
