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

        // The triggers keyed by their event id (the first trigger of each id).
        public Dictionary<TEventID, TTrigger> Collection
        {
            get
            {
                var collection = new Dictionary<TEventID, TTrigger>();
                foreach (var trigger in Items)
                {
                    if (trigger != null && !collection.ContainsKey(trigger.EventID))
                    {
                        collection.Add(trigger.EventID, trigger);
                    }
                }
                return collection;
            }
        }

        // Named groups of triggers that triggers draw random actions from, and how many actions a
        // draw from this collection (as a group) takes.
        public EventTriggerGroup<TEventID, TTrigger> Group { get; set; }

        public int NumberOfAllowedActions { get; set; }

        // The first trigger of the event id.
        public bool TryGetEvent(TEventID eventID, out TTrigger trigger)
        {
            foreach (var item in Items)
            {
                if (item != null && EqualityComparer<TEventID>.Default.Equals(item.EventID, eventID))
                {
                    trigger = item;
                    return true;
                }
            }
            trigger = default;
            return false;
        }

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

    public class EventTriggerGroup<TEventID, TTrigger> where TTrigger : IEventTrigger<TEventID>
    {
        public Dictionary<string, EventTriggerCollection<TEventID, TTrigger>> Collection { get; set; } = new Dictionary<string, EventTriggerCollection<TEventID, TTrigger>>();
    }
}
