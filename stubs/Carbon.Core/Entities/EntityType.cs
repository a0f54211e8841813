// Stands in for the absent engine: base of the entity kinds (the simulation's Sim derives from it).
namespace Carbon.Core.Entities
{
    public abstract class EntityType
    {
    }
}
