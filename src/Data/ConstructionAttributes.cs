/*
 * Holds the construction data of an entity blueprint: build time, inventory costs, starting
 * health, the power and anchor-tag placement rules, the target layer, an optional blueprint
 * spawned when construction begins, perimeter snapping and a placement sound. Every property is
 * exposed through PropertyMetadata under the "Entity Construction", "Placement System" or
 * "Construction" category.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;
using Carbon.Audio;
using Carbon.Core.Data.References;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ConstructionAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// ValueRange declares zero as the minimum and sets no maximum, so a construction time of 0
        /// is within range.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Construction Time", "Entity Construction", "The time in seconds for a entity to be constructed.")]
        public Real ConstructionTime { get; set; }

        [PropertyMetadata(true, "Inventory Costs", "Entity Construction", "Which inventory and how much it will cost to construct the blueprint. A collection of inventory + cost.")]
        public InventoryCostCollection InventoryCosts { get; set; }

        [PropertyMetadata(true, "Needs Power", "Entity Construction", "If true, this entity can only be built inside the power grid")]
        public bool NeedsPower { get; set; }

        /// <summary>
        /// Like ConstructionTime, this declares a lower bound of zero and no upper bound.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Initial Health", "Entity Construction", "How much health this entity starts with when starting construction.")]
        public Real InitialHealth { get; set; }

        [PropertyMetadata(true, "Tag Required To Build On", "Placement System", "If set, this entity must be built on an anchor with the matching tag")]
        public Reference<Tag> TagRequiredToBuildOn { get; set; }

        /// <summary>
        /// The blacklist view leaves ConstructionLayer.None out of the values it offers, so the
        /// layer offered for selection is always a real layer.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.BlackList, typeof(ConstructionLayer), ConstructionLayer.None)]
        [PropertyMetadata(true, "Construction Layer", "Construction", "Which layer this entity will be built on.")]
        public ConstructionLayer ConstructionLayer { get; set; }

        [PropertyMetadata(true, "Deployer blueprint", "Construction", "A blueprint for an entity to be spawned immediately when construction begins")]
        public Reference<EntityBlueprint> DeployerBlueprint { get; set; }

        /// <summary>
        /// DISABLED (the default): the site keeps its own orientation; snapped to a perimeter it
        /// takes its constructor's.
        /// </summary>
        [PropertyMetadata(true, "Perimeter Snap", "Construction", "Whether the structure snaps to a perimeter, taking its constructor's orientation.")]
        public PerimeterSnapType PerimeterSnap { get; set; }

        [PropertyMetadata(true, "Effect Clip", "Construction", "The sound the entity plays when it is placed.")]
        public DataReference<AudioClip> EffectClip { get; set; }
    }
}
