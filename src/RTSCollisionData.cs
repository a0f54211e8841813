/*
 * An immutable collision record: an entity, a two-dimensional NoCollisionOffset and a
 * YieldPriority, all fixed by the constructor. RTSCollisionMessageComponent gathers these records
 * in its Collisions list.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility.Optimization;

namespace Carbon.Simulation
{
    public struct RTSCollisionData
    {
        public readonly Entity<Sim> Entity;
        public readonly Vector2 NoCollisionOffset;
        public readonly YieldPriority YieldPriority;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTSCollisionData(
            Entity<Sim> entity,
            Vector2 noCollisionOffset,
            YieldPriority yieldPriority)
        {
            Entity = entity;
            NoCollisionOffset = noCollisionOffset;
            YieldPriority = yieldPriority;
        }
    }
}
