/*
 * Holds the text and icon shown for a tutorial in the unit info panel, edited through property
 * metadata. The constructor sets IconPrimary to the no-asset descriptor, so the icon reads as
 * absent rather than unset until one is assigned. The three strings start null.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class TutorialInfoAttribute : ObjectBase
    {
        public TutorialInfoAttribute()
        {
            IconPrimary = StreamableAssetDescriptor.kNoAsset;
        }

        [PropertyMetadata(true, "DisplayName", "InfoView", "The name that shows in the unit info panel.")]
        public string DisplayName
        {
            get;
            set;
        }

        [PropertyMetadata(true, "Description", "InfoView", "The description that shows in the unit info panel.")]
        public string Description
        {
            get;
            set;
        }

        [PropertyMetadata(true, "SecondaryDescription", "InfoView", "The secondary description that shows in the unit info panel.")]
        public string SecondaryDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Tagged with the "ui" asset bundle subpath. It holds kNoAsset until a real asset is
        /// assigned.
        /// </summary>
        [PropertyMetadata(true, "IconPrimary", "InfoView", "The primary icon for this tutorial.")]
        [StreamableAssetTypePropertyAttribute(AssetBundleSubPath = "ui")]
        public StreamableAssetDescriptor IconPrimary
        {
            get;
            set;
        }
    }
}
