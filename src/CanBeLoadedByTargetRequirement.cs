using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    ///     <para>
    ///         Requirement to check if one entity can be loaded by another.
    ///         The self entity will be checked if it can be built by the target entity (can it be loaded)
    ///         based on the self entity's CanLoadIntoSet
    ///     </para>
    ///     <para>
    ///         See target requirement for reversed states.
    ///     </para>
    /// </summary>
    [AttributeType]
    public sealed class CanBeLoadedByTargetRequirement : RequirementBase
    {
        /// <summary>
        /// The check reads the self entity's CanLoadIntoSet. CanLoadTargetRequirement is the
        /// reverse case and reads the target's set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanBeLoadedByTargetRequirement()
        {
        }
    }
}
