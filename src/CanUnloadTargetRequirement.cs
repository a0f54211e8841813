/*
 * A requirement type with no settings, so it carries nothing but its type.
 */
using Carbon.Core;
using Carbon.Attributes;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class CanUnloadTargetRequirement : RequirementBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanUnloadTargetRequirement() { }
    }
}
