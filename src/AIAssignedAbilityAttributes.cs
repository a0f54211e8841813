using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct AIArmySpecificationEntry
    {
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AIArmySpecificationEntry(Reference<Tag> unitTag, Real proportion)
        {
            Tag = unitTag;
            Proportion = proportion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(AIArmySpecificationEntry a, AIArmySpecificationEntry b)
        {
            return a.Tag == b.Tag && a.Proportion == b.Proportion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(AIArmySpecificationEntry a, AIArmySpecificationEntry b) => !(a == b);
    }

    public class AIArmySpecificationTier
    {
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
}
