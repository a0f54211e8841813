/*
 * Defines one vital by the inventory that holds its amount, plus two flags that govern damage to
 * it. One flag decides whether damage modifiers apply; the other decides whether damage this vital
 * cannot absorb passes to the next vital by priority.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Not sealed, unlike the other attribute types here, so subclasses inherit these three
    /// settings.
    /// </summary>
    [AttributeType]
    public class VitalsAttributes : ObjectBase
    {
        /// <summary>
        /// Only the inventory reference is marked required. Both flags default to false, so by
        /// default modifiers are off and bleedover is not allowed.
        /// </summary>
        private Reference<InventoryAttributes> trackingInventory;
        private bool useDamageModifiers;
        private bool allowBleedover;

        
        /// <summary>
        /// The inventory used to track the value of the vitals; i.e. life, energy, shields, supplies
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Tracking Inventory", "Vitals", "The Inventory used to keep track of the quantity of vitals.")]
        public Reference<InventoryAttributes> TrackingInventory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => trackingInventory;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => trackingInventory = value;
        }

        /// <summary>
        /// Stored as a plain flag; this class applies no modifiers itself.
        /// </summary>
        [PropertyMetadata(true, "Use Damage Modifiers", "Vitals", "Whether damage modifiers effect changes to this inventory")]
        public bool UseDamageModifiers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => useDamageModifiers;


            [MethodImpl(MethodImplOptions.NoInlining)]
            set => useDamageModifiers = value;
        }

        [PropertyMetadata(true, "Allow Bleedover", "Vitals", "If damage cannot be absorbed by this vital, AllowBleedover determines if the remaining damage disappears, or gets applied to the next prioritized Vital.")]
        public bool AllowBleedover
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => allowBleedover;


            [MethodImpl(MethodImplOptions.NoInlining)]
            set => allowBleedover = value;
        }
    }
}
