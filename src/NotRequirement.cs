/*
 * Data for the requirement that inverts one other requirement; the reference is marked required,
 * and SatisfyNotRequirement returns true exactly when the referenced requirement is not satisfied.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public class NotRequirement : RequirementBase
    {
        [RequiredReference]
        [PropertyMetadata(true, "Requirement", "Requirement", "The requirement that needs to not be satisfied.")]
        public Reference<RequirementBase> Requirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NotRequirement()
        {
        }
    }
}
