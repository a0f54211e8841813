/*
 * Marker requirement with no settings of its own; its only member is an empty constructor.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class InVisionRequirement: RequirementBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InVisionRequirement()
        {

        }
    }
}
