using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Editable targeting filter for an ability, with properties grouped under "Flags" and
    /// "Requirement" in metadata. TargetType is checked first; the position-only settings, the
    /// entity-only settings and the two target requirements each apply to one kind of target only.
    /// </summary>
    [AttributeType]
    public sealed class TargetFilterAttributes : ObjectBase
    {
        /// <summary>Which kind of thing the ability can target for use (entity vs position vs unit only).</summary>
        /// <remarks>This acts as the highest level filter for targeting.</remarks>
        [PropertyMetadata(true, "Target Type Flags", "Flags", "Targeting filter based on the type of target.")]
        public TargetType TargetType
        {
            // Every accessor in this class is marked NoInlining, so each get and set stays a real
            // method call; new properties should keep the same pattern.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return targetType; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { targetType = value; }
        }
        /// <summary>
        /// Holds whatever value the setter stores; the class applies no check or default of its
        /// own.
        /// </summary>
        private TargetType targetType;

        /// <summary>If we are targeting a position, determines whether or not the position has to be pathable</summary>
        [PropertyMetadata(true, "Allow Unpathable Position", "Flags", "Check if the position is pathable or not. " +
                                        "Does not apply to target entity.")]
        public bool AllowUnpathablePosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return allowUnpathablePosition; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { allowUnpathablePosition = value; }
        }
        /// <summary>
        /// Left unset this is false, so a position target is held to the pathability check unless
        /// the data turns it on.
        /// </summary>
        private bool allowUnpathablePosition;

        /// <summary>If we are targeting a position, determines which layer we must be able to build on top of, if any</summary>
        [PropertyMetadata(true, "Layer Must Able To Build On", "Flags", "Which layer we must be able to build on top if any.")]
        public ConstructionLayer LayerMustAbleToBuildOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return layerMustAbleToBuildOn; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { layerMustAbleToBuildOn = value; }
        }
        /// <summary>
        /// Left unset this holds the enum's zero value; the summary describes the layer as "if
        /// any", so that value is the no-layer case only if the enum defines it that way.
        /// </summary>
        private ConstructionLayer layerMustAbleToBuildOn;

        /// <summary>If we are targeting a position, determines whether or not the targeted position may be outside of the map bounds</summary>
        [PropertyMetadata(true, "Allow Out Of Bounds Position", "Flags", "Check if the position is outside of the map bounds")]
        public bool AllowOutOfBoundsPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return allowOutOfBoundsPosition; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { allowOutOfBoundsPosition = value; }
        }
        /// <summary>
        /// Left unset this is false, so out-of-bounds positions are refused by default.
        /// </summary>
        private bool allowOutOfBoundsPosition;

        /// <summary>Whether or not the target must have been damaged. Applies to entities with health only.</summary>
        [PropertyMetadata(true, "Target Must Be Damaged", "Flags", "Targeting filter based on whether or not the target has been damaged. Applies to entities with health only.")]
        public bool TargetMustBeDamaged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return targetMustBeDamaged; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { targetMustBeDamaged = value; }
        }
        /// <summary>
        /// Entities without health are outside this check, according to the summary.
        /// </summary>
        private bool targetMustBeDamaged;

        /// <summary>Whether or not non-targetable targets are legal.  If FALSE, ALL non-targetable targets are not legal. If TRUE, ALL non-targetable targets (including suspended entities) are also legal.</summary>
        [PropertyMetadata(true, "Can Target Non Targetable", "Flags", "If true, all non targetable entities " +
                                                                     "(including suspended entities) " +
                                                                     "will be targetable.")]
        public bool CanTargetNonTargetable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return canTargetNonTargetable; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { canTargetNonTargetable = value; }
        }
        /// <summary>
        /// This is all or nothing, with no per-case setting: true admits every non-targetable
        /// entity, suspended ones included.
        /// </summary>
        private bool canTargetNonTargetable;

        /// <summary>Whether or not the caster/attacker entity can be a target itself.</summary>
        [PropertyMetadata(true, "Can Target Self", "Flags", "Targeting filter that determines whether or not the caster/attacker entity can be a target itself.")]
        public bool CanTargetSelf
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return canTargetSelf; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { canTargetSelf = value; }
        }
        /// <summary>
        /// Left unset this is false, so the caster or attacker is excluded from its own targets by
        /// default.
        /// </summary>
        private bool canTargetSelf;

        /// <summary>The types of diplomatic states we can target.  This only applies to target entities.</summary>
        [PropertyMetadata(true, "Alliance Targeting Flags", "Flags", "Targeting filter based on the alliance between the caster and target. Applies to target entities only.")]
        public DiplomacyState AllianceTargetingFlags
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return allianceTargetingFlags; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { allianceTargetingFlags = value; }
        }
        /// <summary>
        /// A DiplomacyState flag set, compared against the caster-target relation for entity
        /// targets only; positions ignore it.
        /// </summary>
        private DiplomacyState allianceTargetingFlags;

        /// <summary>Optional requirement that the caster must pass to select the target.</summary>
        [PropertyMetadata(true, "Caster Requirement", "Requirement", "The requirement the caster must pass to select the target")]
        public Reference<RequirementBase> CasterRequirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return casterRequirement; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { casterRequirement = value; }
        }
        /// <summary>
        /// Applies to the caster, not the target, and is optional, so an unset reference means no
        /// extra caster condition.
        /// </summary>
        private Reference<RequirementBase> casterRequirement;

        /// <summary>Optional requirement that needs to be met by the target entity to make a selection. This does NOT affect positions.</summary>
        [PropertyMetadata(true, "Target Entity Requirement", "Requirement", "The requirements that must be valid for the target entity to be used as a target")]
        public Reference<RequirementBase> TargetEntityRequirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return targetEntityRequirement; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { targetEntityRequirement = value; }
        }
        /// <summary>
        /// Optional; affects entity targets only, never positions.
        /// </summary>
        private Reference<RequirementBase> targetEntityRequirement;

        /// <summary>Optional requirements that must be passed in order to select a position. This does NOT affect entities.</summary>
        [PropertyMetadata(true, "Target Position Requirement", "Requirement", "The requirements that must be valid " +
                                                                               "for the target position to be used as a target")]
        public Reference<RequirementBase> TargetPositionRequirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return targetPositionRequirement; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { targetPositionRequirement = value; }
        }
        /// <summary>
        /// Optional; the position counterpart of TargetEntityRequirement, and it never affects
        /// entity targets.
        /// </summary>
        private Reference<RequirementBase> targetPositionRequirement;
    }
}
