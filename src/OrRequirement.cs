/*
 * Data for the composite requirement that holds when at least one listed requirement holds;
 * SatisfyOrRequirements stops at the first satisfied entry, and an empty array gives false.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public class OrRequirement : RequirementBase
    {
        [PropertyMetadata(true, "Requirements", "Requirements", "The requirements where at least one needs to be satisfied.")]
        public Reference<RequirementBase>[] Requirements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrRequirement()
        {
        }
    }
}
