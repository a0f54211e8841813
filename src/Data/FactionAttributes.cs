/*
 * Describes a playable faction: its roster categories, UI and presentation references, a tooltip,
 * an audio tag, a UI index, and the videos shown on a multiplayer win or loss. Unlike the
 * blueprint-element classes, it derives from ObjectBase and takes part in post-processing through
 * IPostProcessed.
 */
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class FactionAttributes : ObjectBase, IPostProcessed
    {
        /// <summary>
        /// nameof produces the literal "FactionAttributes" at compile time, so the key tracks the
        /// class name if the class is renamed.
        /// </summary>
        public static readonly string Key = nameof(FactionAttributes);

        [PropertyMetadata(true, "Info View Attributes", "Presentation", "The UI display attributes for this faction (e.g. Name, Description, Icon)")]
        public Reference<ObjectBase> InfoViewAttributes { get; set; }
        
        /// <summary>
        /// There is no initializer, so this array stays null until it is assigned, and code that
        /// reads it gets no empty array by default.
        /// </summary>
        [PropertyMetadata(true, "Available roster", "Roster", "All roster items available for this faction")]
        public RosterItemCategoryAttributes[] AvailableRoster { get; set; }
        
        [PropertyMetadata(true, "Tooltip", "UI", "The text to display when showing a tooltip.")]
        public ParameterizedTooltipAttributes Tooltip { get; set; }

        [PropertyMetadata(true, "Campaign Occlusion Ramp Texture", "Presentation", "Campaign ramp texture used for the occlusion color mask.")]
        public FactionColorAttribute CampaignRampTexture { get; set; }
        
        [PropertyMetadata(true, "Profile Item Category Tag Value", "Presentation", "The category tag value associated with this faction, used in the UI for filtering")]
        public Reference<ObjectBase> ProfileItemCategoryTagValue { get; set; }

        [PropertyMetadata(true, "Faction Audio Tag", "Audio", "Tag for audio use")]
        public AudioTag FactionAudioTag { get; set; }

        /// <summary>
        /// This is a plain int with no ValueRange, so no bound is declared for the index.
        /// </summary>
        [PropertyMetadata(true, "UI Faction Index", "UI", "Used for elements that are controlled via faction")]
        public int UIFactionIndex { get; set; }

        /// <summary>
        /// Both videos carry the same "ui" asset bundle sub path.
        /// </summary>
        [PropertyMetadata(true, "Faction Multiplayer Victory Video", "UI", "The video shown to the player when they win as this faction.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor FactionMultiplayerVictoryVideo { get; set; }
        
        [PropertyMetadata(true, "Faction Multiplayer Loss Video", "UI", "The video shown to the player when they lose as this faction.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor FactionMultiplayerLossVideo { get; set; }

        #region IPostProcessed

        /// <summary>
        /// Because OnLoad is implemented explicitly, it can only be called through an
        /// IPostProcessed reference. Its body leaves the object unchanged.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
        }

        #endregion
    }
}
