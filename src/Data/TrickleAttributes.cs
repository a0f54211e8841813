/*
 * TrickleAttributes describes one repeating transfer into an inventory. It sets how often the
 * transfer runs, how much it moves, which inventory, which operator is applied, which entities
 * receive it and an optional requirement. TrickleAttributesCollection is the blueprint element
 * that holds a list of these entries, so one entity can carry several trickles.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using LitJson;
using Carbon.Pipeline;
using System.Collections.Generic;
using Carbon.Core.Simulation.Subsystems.Exchange;
using Numerics = Carbon.Core.Numerics;

namespace Carbon.Simulation.Data
{

    #region TrickleAttributesCollection

    /// <summary>
    /// TrickleAttributes data class.
    /// </summary>
    [Serializable]
    public sealed class TrickleAttributes
    {
        #region Properties

        /// <summary>
        /// Seconds between trickles, counted after the first trickle.
        /// </summary>
        private Numerics.Q64.Real intervalLength;
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(MustOverride = true, Group = "Trickle", Description = "The delay in seconds between trickles (after the initial trickle)", Name = "IntervalLength")]
        public Numerics.Q64.Real IntervalLength { get { return intervalLength; } set { intervalLength = value; } }

        private int amount;
        /// <summary>
        /// The editor keeps the amount at zero or more; the setter does not check it.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(MustOverride = true, Group = "Trickle", Description = "Amount to trickle.", Name = "Amount")]
        public int Amount { get { return amount; } set { amount = value; } }

        private Reference<InventoryAttributes> inventoryType;
        [PropertyMetadata(MustOverride = true, Group = "Trickle", Description = "Inventory type to trickle.", Name = "InventoryType")]
        [RequiredReference]
        public Reference<InventoryAttributes> InventoryType { get { return inventoryType; } set { inventoryType = value; } }

        /// <summary>
        /// The operator used to apply Amount to the inventory.
        /// </summary>
        private TransactionOperator op;
        /// <summary>
        /// Hides None from the editor, so every trickle gets a real operator.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.ExcludeRange, typeof(TransactionOperator), TransactionOperator.None)]
        [PropertyMetadata(MustOverride = true, Group = "Trickle", Description = "Which operator the trickle will use", Name = "Operator")]
        public TransactionOperator Operator { get { return op; } set { op = value; } }

        private TrickleTargetType targetType;
        /// <summary>
        /// Chooses which entity or entities receive the trickle.
        /// </summary>
        [PropertyMetadata(MustOverride = true, Group = "Trickle", Description = "Which entity or entities will receive the trickle", Name = "Target<Sim> type")]
        public TrickleTargetType TargetType { get { return targetType; } set { targetType = value; } }

        private Reference<RequirementBase> requirement;
        /// <summary>
        /// Optional; with no requirement set, the description says the trickle applies without a
        /// check.
        /// </summary>
        [PropertyMetadata(MustOverride = true, Group = "Trickle", Description = "If a requirement is present, it must be satisfied before the trickle will be applied to the inventory", Name = "Trickle Requirement")]
        public Reference<RequirementBase> TrickleRequirement { get { return requirement; } set { requirement = value; } }

        #endregion
    }
    #endregion


    /// <summary>
    /// Trickle attributes definitions
    /// </summary>
    [AttributeType]
    public sealed class TrickleAttributesCollection : EntityBlueprintElement
    {
        /// <summary>
        /// One entry for each trickle the entity runs.
        /// </summary>
        private List<TrickleAttributes> trickleEntries;

        #region Construction
        /// <summary>
        /// Creates an instance.
        /// </summary>
        public TrickleAttributesCollection() : base() { }
        #endregion

        #region Properties


        /// <summary>
        /// Uses the same editor group name as ProductionAttributes.
        /// </summary>
        [PropertyMetadata(MustOverride = true, Group = "Entity Production", Description = "A collection of entries that provide trickle.", Name = "Trickle Entries")]
        public List<TrickleAttributes> TrickleEntries { get { return trickleEntries; } set { trickleEntries = value; } }

        #endregion
    }

}
