using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Fog of war configuration for entities as part of the blueprint data. Entities can be configured to have different levels of visibility and detectability.
    /// </summary>
    [AttributeType]
    public sealed class FogOfWarAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// No fields are set here; all settings start at their type defaults, meaning zero, the
        /// default Detectability and not memorable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FogOfWarAttributes()
        {
        }

        /// <summary>
        /// Clamped at zero by its setter. A duration of 0 gives no reveal time.
        /// </summary>
        private Real __revealAttackDuration;
        /// <summary>
        /// Stored as given, with no validation.
        /// </summary>
        private Detectability __detectability;   
        private bool __memorable;

        /// <summary>
        /// Gets or sets float, in seconds, for how long to reveal attacks from this entity.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "RevealAttackDuration", "Fog Of War", "How long (in seconds) to reveal this entity for when it attacks.")]
        public Real RevealAttackDuration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __revealAttackDuration;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __revealAttackDuration = value < Real.Zero ? Real.Zero : value;
        }

        /// <summary>
        /// Gets or sets the detectability flags used to determine if a entity is hidden from enemy state.
        /// </summary>
        [PropertyMetadata(true, "Detectability", "Fog Of War", "Determines if this entity can be spotted by others.")]
        public Detectability Detectability
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __detectability;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __detectability = value;
        }

        /// <summary>
        /// Gets or sets whether to create a snapshot of an entity when it becomes "unknown" (e.g. unseen by enemies).
        /// </summary>
        [PropertyMetadata(true, "Memorable", "Fog Of War", "Show a snapshot of this entity when it's not in vision anymore.")]
        public bool Memorable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __memorable;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __memorable = value;
        }
    }
}
