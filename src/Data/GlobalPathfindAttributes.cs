/*
 * Holds one global pathfinding setting, the largest unit radius the pathfinder must allow for, as
 * a Real with a declared minimum of zero.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class GlobalPathfindAttributes : ObjectBase
    {
        /// <summary>
        /// The setter applies no range check of its own; the zero minimum exists only as the
        /// ValueRange attribute on the property.
        /// </summary>
        private Real m_MaxPathfinderRadius;

        [ValueRangeAttribute(MinValue = 0.0f)]
        [PropertyMetadataAttribute(
            true, "Max Pathfinder Radius", "Pathfind Settings",
            "What is the widest unit we need to account for. High values have a performance impact, so keep this only as wide as needed.")]
        public Real MaxPathfinderRadius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_MaxPathfinderRadius;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_MaxPathfinderRadius = value;
            }
        }
    }
}
