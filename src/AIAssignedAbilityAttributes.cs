/*
 * Describes how an AI builds its army: a specification holds tiers, and each tier has
 * requirements, a weight, a population base and entries pairing a unit tag with its proportion.
 * Entries also carry counters and a roster selection that army production fills in; equality
 * ignores these. Produceable falls back to Tag.Any when the tag reference or its value is null.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct AIArmySpecificationEntry
    {
        /// <summary>
        /// Built with the default constructor, so every field holds its default; as a public static
        /// field it can be reassigned.
        /// </summary>
        public static AIArmySpecificationEntry None = new AIArmySpecificationEntry();

        /// <summary>
        /// The Unit Tag is used to find unit to produce associated with it.
        /// </summary>
        [PropertyMetadata(true, "Unit Tag", "Army", "The Unit Tag is used to find unit to produce associated with it.")]
        public Reference<Tag> Tag;

        /// <summary>
        /// This represent the proportion that tag will represente in the army produced for this Army Specification Tier
        /// </summary>
        [PropertyMetadata(true, "Proportion", "Army", "This represent the proportion that tag will represente in the army produced for this Army Specification Tier")]
        public Real Proportion;

        /// <summary>
        /// What the AI's army production keeps of the entry: the index of the tag it produces, how
        /// many of its units stand and how many are available, and the roster it selects from.
        /// </summary>
        public int Produceable => Tag?.Value != null ? Tag.Value.Index : Carbon.Simulation.Data.Tag.Any;
        public int Total;
        public int Available;
        public RosterSelection Roster;

        /// <summary>
        /// Only the tag and proportion are set; Total, Available and Roster keep their defaults
        /// until production fills them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIArmySpecificationEntry(Reference<Tag> unitTag, Real proportion)
        {
            Tag = unitTag;
            Proportion = proportion;
        }

        /// <summary>
        /// Two entries are equal when tag and proportion match; Total, Available and Roster are not
        /// compared, so an entry with counts still equals a freshly built entry with the same tag
        /// and proportion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(AIArmySpecificationEntry a, AIArmySpecificationEntry b)
        {
            return a.Tag == b.Tag && a.Proportion == b.Proportion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(AIArmySpecificationEntry a, AIArmySpecificationEntry b) => !(a == b);
    }

    /// <summary>
    /// One level of an army specification; its Requirements reference is marked required, and
    /// Weight starts at one unless set.
    /// </summary>
    public class AIArmySpecificationTier
    {
        /// <summary>
        /// The weight of the tier's composition in the army production's score.
        /// </summary>
        public Real Weight { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = Real.One;

        /// <summary>
        /// The Requirements to select that Army Specification Tier
        /// </summary>
        [RequiredReferenceAttribute]
        [PropertyMetadata(true, "Requirements", "Army", "The Requirements to select that Army Specification Tier")]
        public Reference<RequirementBase> Requirements     { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The Population Base used to calculate the proportion of each tag in the entries.
        /// </summary>
        [PropertyMetadata(true, "Population Base", "Army", "The Population Base used to calculate the proportion of each tag in the entries.")]
        public int PopulationBase { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The entries for the Army Specification Tier
        /// </summary>
        [PropertyMetadata(true, "Entries", "Army", "The entries for the Army Specification Tier")]
        public AIArmySpecificationEntry[] Entries           { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    /// <summary>
    /// Contain all the unit's Tag used to produce an army.
    /// </summary>
    [AttributeType]
    public sealed class AIArmySpecificationAttributes : ObjectBase
    {
        /// <summary>
        /// The list of Army Specifiations Tier used to define this Army Specification.
        /// </summary>
        [PropertyMetadata(true, "Specification Tiers", "Armor", "The list of Army Specifiations Tier used to define this Army Specification.")]
        public AIArmySpecificationTier[] ArmySpecificationTiers  { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    /// <summary>
    /// The roster an army specification entry selects its units from: the selected units and how
    /// many it needs at least (0xFF: no minimum).
    /// </summary>
    public struct RosterSelection
    {
        /// <summary>
        /// Indices of the units the roster selection holds.
        /// </summary>
        public Carbon.Core.Collections.Collection<int> Index;
        public int MinCount;
    }
}
