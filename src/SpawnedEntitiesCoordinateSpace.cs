/*
 * Whether a spawn offset is measured in world or local space.
 */
namespace Carbon.Simulation
{
    public enum SpawnedEntitiesCoordinateSpace
    {
        World,
        Local
    }
}
