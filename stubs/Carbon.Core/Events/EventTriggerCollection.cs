// Stands in for the absent engine: a table of event triggers in game data, keyed by event id.
namespace Carbon.Core.Events
{
    public class EventTriggerCollection<TEventID, TTrigger> where TTrigger : IEventTrigger<TEventID>
    {
    }
}
