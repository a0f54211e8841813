// Stands in for the absent engine: the entity set an entity handle points into.
namespace Carbon.Core.Entities
{
    public enum EntityDestination
    {
        None,
        LiveEntities
    }
}
