// Stands in for the absent engine: a table of event triggers in game data, keyed by event id. It loads from an
// object whose "Items" lists the triggers; enumerating it yields them in that order.
using System;
using System.Collections.Generic;

namespace Carbon.Core.Events
{
    public class EventTriggerCollection<TEventID, TTrigger> where TTrigger : IEventTrigger<TEventID>
    {
        public List<TTrigger> Items { get; private set; } = new List<TTrigger>();

        public List<TTrigger>.Enumerator GetEnumerator() => Items.GetEnumerator();

        // Valid when every trigger is present and, for an enum id, names a declared value.
        public bool IsValidCollection()
        {
            foreach (var trigger in Items)
            {
                if (trigger == null)
                {
                    return false;
                }
                if (typeof(TEventID).IsEnum && !Enum.IsDefined(typeof(TEventID), trigger.EventID))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
