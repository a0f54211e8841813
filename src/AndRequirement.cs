/*
 * Data for the composite requirement that holds only when every listed requirement holds;
 * RequirementValidator.SatisfyAndRequirement evaluates it, and an empty array counts as satisfied.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public class AndRequirement : RequirementBase
    {
        [PropertyMetadata(true, "Requirements", "Requirements", "The requirements that all need to be satisfied.")]
        public Reference<RequirementBase>[] Requirements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AndRequirement()
        {
        }
    }
}
