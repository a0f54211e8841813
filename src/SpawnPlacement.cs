/*
 * Where and how a spawned entity is placed: its offset, the offset's coordinate space, and its
 * rotation.
 */
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct SpawnPlacement
    {
        public Vector3 Offset;
        public SpawnedEntitiesCoordinateSpace CoordinateSpace;
        public Real SpawnedEntityRotation;
    }
}
