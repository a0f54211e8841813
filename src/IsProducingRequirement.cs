/*
 * A requirement with a single setting, the production item type an entity must be producing. This
 * class only stores that value.
 */
using Carbon.Core;
using Carbon.Attributes;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class IsProducingRequirement : RequirementBase
    {
        [PropertyMetadata(true, "Item Type", "Production", "What this entity needs to be producing for the requirement to return true")]
        public ProductionItemType ItemType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mItemType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mItemType = value; }
        }
        /// <summary>
        /// This is the backing field for ItemType, and it holds the enum's default value until it
        /// is set.
        /// </summary>
        private ProductionItemType mItemType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IsProducingRequirement() { }
    }
}
