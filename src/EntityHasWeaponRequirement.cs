using System.Runtime.CompilerServices;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    ///     <para>
    ///         Requirement that checks whether the self entity has any type of weapon component on it.
    ///         Can be turret, turret concealed, gun, on kill effect.
    ///     </para>
    /// </summary>
    [AttributeType]
    public sealed class EntityHasWeaponRequirement : RequirementBase
    {
        /// <summary>
        /// The requirement has no settings, so any of the weapon kinds listed above satisfies it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityHasWeaponRequirement()
        {
        }
    }
}
