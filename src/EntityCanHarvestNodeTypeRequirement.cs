using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    ///     <para>
    ///         Requirement that checks if an entity is allowed to harvest stacking nodes. 
    ///     </para>
    /// </summary>
    [AttributeType]
    public sealed class EntityCanHarvestNodeTypeRequirement : RequirementBase
    {
        /// <summary>
        /// The requirement has no settings, so the empty constructor is all that defines it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityCanHarvestNodeTypeRequirement()
        {
        }
    }
}
