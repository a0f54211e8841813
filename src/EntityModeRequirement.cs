using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    ///     <para>
    ///         Requirement that checks whether an entity is in a given mode (game or special)
    ///     </para>
    /// </summary>
    [AttributeType]
    public sealed class EntityModeRequirement : RequirementBase
    {
        /// <summary>
        ///     The entity mode to check for.
        /// </summary>
        private EntityMode mMode;


        /// <summary>
        ///     The entity mode to check for.
        /// </summary>
        [PropertyMetadata(true, "Mode", "Entity mode", "The mode the entity needs to be to pass the requirement")]
        public EntityMode Mode
        {
            // The entity must be in exactly this mode for the requirement to pass.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mMode;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mMode = value;
        }

        /// <summary>
        /// The requirement is created empty, so Mode holds the enum's default until it is
        /// configured.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityModeRequirement()
        {
        }
    }
}
