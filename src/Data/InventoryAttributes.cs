/*
 * Describes one inventory or resource type as attribute data. It covers how the UI shows the type,
 * the failure feedback for holding too little of it, and a speech response whose audio tags play
 * once a resource total passes a set maximum. The two static fields name the empty cases, and
 * since Free is assigned from None, both hold null and compare equal.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Attributes.Preloading;
using Carbon.Audio;
using Carbon.Core.Numerics.Q64;
using Carbon.Core;
using Carbon.Core.Utility;
using Carbon.Core.Validation;
using Carbon.Simulation;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class InventoryAttributes : ObjectBase
    {
        /// <summary>
        /// No inventory: what a harvester carries when it carries nothing, and a node type not yet
        /// known.
        /// </summary>
        public static readonly InventoryAttributes None = null;

        /// <summary>
        /// A harvester's cargo before the first resource it takes fixes its type; it carries
        /// nothing yet.
        /// </summary>
        public static readonly InventoryAttributes Free = None;

        /// <summary>
        /// The display name, icon and colour are plain data, and nothing in this class formats or
        /// checks them.
        /// </summary>
        [PropertyMetadata(true, "Display Name", "")]
        public string DisplayName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Icon", "")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor Icon { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Color", "")]
        public Colour Color { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Display Format", "")]
        public string DisplayFormat { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        private const int kInitialAudioTagCollectionSize = 4;

        [PropertyMetadata(true, "Insufficent Amount Feedback", "", "The id used when there is insufficient of this inventory")]
        public Reference<FailureID> InsufficientAmountFeedback { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The value range keeps this at zero or above. The trigger needs the total to exceed the
        /// value, so with a maximum of 100, a total of 100 stays silent while 101 fires. At zero,
        /// any positive total already fires it.
        /// </summary>
        [PropertyMetadata(true, "Speech Response - Resource Attribute Maximum", "", "When the resource total goes above this value, a speech response will be triggered.")]
        [ValueRange(MinValue = 0.0)]
        public Real AttributeValueMax { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// These tags are used only with AttributeValueMax, so setting one without the other leaves
        /// the speech response incomplete.
        /// </summary>
        [PropertyMetadata(true, "Speech Response - Audio Tags", "", "Audio Tags for when this inventory item goes above the resource attribute maximum.")]
        [Carbon.Core.Utility.DirectCopyOnMigration]
        public AudioTagCollection AudioTags { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Typed as a plain ObjectBase reference, so any attribute object can fill it and the UI
        /// must cope with whatever type it gets.
        /// </summary>
        [PropertyMetadata(true, "Display InfoViewAttributes", "UI", "A collection of visual data for the UI about this inventory")]
        [Carbon.Core.Utility.DirectCopyOnMigration]
        public Reference<ObjectBase> InfoView { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
