/*
 * Holds a collision layer mask that a layer must have and one that it must not have, and tests a
 * given layer against both.
 */
using Carbon.Core;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct FormationLayer
    {
        public readonly RTSCollisionLayer Include;
        public readonly RTSCollisionLayer Exclude;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FormationLayer(RTSCollisionLayer include, RTSCollisionLayer exclude = RTSCollisionLayer.None)
        {
            Include = include;
            Exclude = exclude;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Matches(RTSCollisionLayer layer)
        {
            // Both tests must pass. Exclude is None when the constructor is not given one.
            return layer.HasBits(Include) && layer.HasFlagFast(Exclude) == false;
        }
    }
}
