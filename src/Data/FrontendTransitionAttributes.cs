/*
 * Front-end settings for entering the campaign page. They hold a flag for using campaign
 * transition videos, the highest campaign act number, and two lists of streamable video assets,
 * one for the transition and one for the page background. Both video lists are tagged with the ui
 * asset bundle sub-path.
 */
using ComponentModel = System.ComponentModel;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Collections;

using EditorAttributes = Carbon.Attributes.Editor;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [TechTreeSetting(Definition = "Frontend Transition Attributes", Category = TechTreeCategory.FrontEnd)]
    public sealed class FrontendTransitionAttributes : ObjectBase
    {
        /// <summary>
        /// Both video lists start empty rather than null. MaxCampaignAct is not set here, so it
        /// stays 0 until data provides it.
        /// </summary>
        public FrontendTransitionAttributes() : base()
        {
            UseCampaignTransitionVideo = false;
            TransitionVideo = new Collection<StreamableAssetDescriptor>();
            BackgroundVideo = new Collection<StreamableAssetDescriptor>();
        }

        /// <summary>
        /// The panel name here is UseTransitionVideo, which differs from the property name.
        /// </summary>
        [PropertyMetadata(
            Name = "UseTransitionVideo",
            Category = "",
            Description = "True if is to use campaign transtion movies")]
        public bool UseCampaignTransitionVideo { get; set; }

        [PropertyMetadata(
            Name = "MaxCampaignAct",
            Category = "",
            Description = "Get the max act num of campaign")]
        public int MaxCampaignAct { get; set; }


        [PropertyMetadata(
            Name = "TransitionVideo",
            Category = "",
            Description = "Transition video when entering campaign page from main page")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public Collection<StreamableAssetDescriptor> TransitionVideo { get; set; }


        [PropertyMetadata(
            Name = "BackgroundVideo",
            Category = "",
            Description = "Background Video in campaign page")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
        public Collection<StreamableAssetDescriptor> BackgroundVideo { get; set; }

    }
}
