/*
 * What a harvester's target is: a resource node or a drop-off point.
 */
namespace Carbon.Simulation
{
    public enum HarvesterTargetType
    {
        ResourceNode,
        DropOff
    }
}
