// Stands in for the absent engine: the domain an event is broadcast in; every domain posts to the same receivers here.
namespace Carbon.Core.Events
{
    public enum DomainID
    {
        Network,
    }
}
