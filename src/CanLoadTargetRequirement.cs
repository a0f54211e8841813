using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    ///     <para>
    ///         Requirement to check if one entity can load another.
    ///         The self entity will be checked if it can load the target entity
    ///         based on the target entity's CanLoadIntoSet
    ///     </para>
    ///     <para>
    ///         See target requirement for reversed states.
    ///     </para>
    /// </summary>
    [AttributeType]
    public sealed class CanLoadTargetRequirement : RequirementBase
    {
        /// <summary>
        /// The check reads the target entity's CanLoadIntoSet. CanBeLoadedByTargetRequirement is
        /// the reverse case and reads the self entity's set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanLoadTargetRequirement()
        {
        }
    }
}
