/*
 * Data for the composite requirement that holds only when none of the listed requirements holds;
 * SatisfyNoneRequirement evaluates every entry, and an empty array counts as satisfied.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public class NoneRequirement : RequirementBase
    {
        [PropertyMetadata(true, "Requirements", "Requirements", "The requirements that all need to not be satisfied.")]
        public Reference<RequirementBase>[] Requirements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NoneRequirement()
        {
        }
    }
}
