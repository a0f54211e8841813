/*
 * Lists the tier techs of an entity blueprint and, when loaded, numbers them and indexes them by
 * tech for lookup.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.Utility;
    using LitJson;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    [AttributeType]
    public sealed class TierTechAttributes : EntityBlueprintElement, IPostProcessed
    {
        private TierTech[] tiers = new TierTech[0];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TierTechAttributes() : base()
        {

        }

        [PropertyMetadata(true, "Tiers", "Tiers", "Which tier techs this entity will have")]
        public TierTech[] Tiers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => tiers;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => tiers = value;
        }

        /// <summary>
        /// Neither read from nor written to JSON, and null until OnLoad runs, which rebuilds it
        /// from Tiers on every load.
        /// </summary>
        [JsonIgnore(JsonIgnore.Serializing | JsonIgnore.Deserializing)]
        [DirectCopyOnMigration]
        [PropertyMetadata(false, "", "", "")]
        public Dictionary<TechAttributes, TierTech> TechToTier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // Sized to the tier count. A tech instance that appears twice makes Add throw, so each
            // tech may sit in only one tier.
            TechToTier = new Dictionary<TechAttributes, TierTech>(tiers.Length);

            // The tiers are levelled by their order from 1; the default tier is level 0.
            int tierLevel = 0;
            foreach (var tier in tiers)
            {
                // TierTech must be a reference type for this assignment in a foreach to compile,
                // so the level lands on the same object the dictionary stores. With three tiers,
                // they get levels 1, 2 and 3 in array order.
                tier.TierLevel = ++tierLevel;
                TechToTier.Add(tier.Tech.Instance, tier);
            }
        }
    }
}
