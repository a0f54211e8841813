/*
 * Configuration for a requirement that compares an inventory against a number. It holds which
 * inventory attributes to check, which comparison to apply, whether ValueMode is Absolute or
 * PercentageOfMaximum, and the value itself. All four settings are plain properties with editor
 * metadata, and only the inventory reference is marked required.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    [AttributeType]
    public class InventoryRequirement : RequirementBase
    {
        /// <summary>
        /// These are the two ways Value can be read; Absolute is the first member and so is the
        /// default when nothing sets ValueMode.
        /// </summary>
        public enum ValueType
        {
            Absolute,
            PercentageOfMaximum
        }

        private Reference<Data.InventoryAttributes> mInventory;
        private OperationType mComparisonMode;
        private ValueType mValueMode;
        /// <summary>
        /// No ValueRange is declared here, so, unlike EntityCount in the proximity requirement,
        /// Value has no attribute bound below zero.
        /// </summary>
        private int mValue;

        [PropertyMetadata(true, "Inventory", "Requirement Settings", "The Inventory Attributes to check against the requirement.")]
        [RequiredReference]
        public Reference<Data.InventoryAttributes> Inventory
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mInventory; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mInventory = value; }
        }

        [PropertyMetadata(true, "Comparison Mode", "Requirement Settings", "The comparison mode to use for the inventory.")]
        public OperationType ComparisonMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mComparisonMode; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mComparisonMode = value; }
        }

        [PropertyMetadata(true, "Value Mode", "Requirement Settings", "The comparison type to use for the inventory.")]
        public ValueType ValueMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mValueMode; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mValueMode = value; }
        }

        [PropertyMetadata(true, "Value ", "Requirement Settings", "The value to use for the comparison.")]
        public int Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mValue; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mValue = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InventoryRequirement()
        {

        }
    }
}
