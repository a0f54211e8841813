using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    ///     <para>
    ///         Requirement that checks whether the self entity has a cargo component and has cargo to return.
    ///     </para>
    /// </summary>
    [AttributeType]
    public sealed class EntityHasCargoToReturnRequirement : RequirementBase
    {
        /// <summary>
        /// There is no configuration, and the check depends only on the self entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityHasCargoToReturnRequirement()
        {
        }
    }
}
