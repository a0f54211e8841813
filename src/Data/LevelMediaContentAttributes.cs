/*
 * Holds editable media content for a level in the gameplay bundle: a layout type string, a
 * thumbnail with its title, five generic strings, five textures, five videos and a narrative audio
 * loc ID, with no logic beyond defaults. Every asset field is tagged with the "ui" asset bundle
 * sub path.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
	[AttributeType(AssetBundle = BundleDatabase.Gameplay, OverridesAreNotAllowed = true)]
	public sealed class LevelMediaContentAttributes : ObjectBase
	{
		/// <summary>
		/// Gives every string string.Empty and every asset field
		/// StreamableAssetDescriptor.kNoAsset, so a freshly created object has no null strings and
		/// readers can test assets against that constant.
		/// </summary>
		public LevelMediaContentAttributes() : base()
		{
			LayoutType = string.Empty;
			Thumbnail = StreamableAssetDescriptor.kNoAsset;
			ThumbnailTitle = string.Empty;
			String1 = string.Empty;
			String2 = string.Empty;
			String3 = string.Empty;
			String4 = string.Empty;
			String5 = string.Empty;
			Texture1 = StreamableAssetDescriptor.kNoAsset;
			Texture2 = StreamableAssetDescriptor.kNoAsset;
			Texture3 = StreamableAssetDescriptor.kNoAsset;
			Texture4 = StreamableAssetDescriptor.kNoAsset;
			Texture5 = StreamableAssetDescriptor.kNoAsset;
			Video1 = StreamableAssetDescriptor.kNoAsset;
			Video2 = StreamableAssetDescriptor.kNoAsset;
			Video3 = StreamableAssetDescriptor.kNoAsset;
			Video4 = StreamableAssetDescriptor.kNoAsset;
			Video5 = StreamableAssetDescriptor.kNoAsset;
			// A uint, so the default of zero is also its smallest value; nothing here checks that
			// it names a real loc ID.
			NarrativeAudioLocID = 0;
		}

		/// <summary>
		/// Free-form string; nothing in this class restricts which values are accepted, and it
		/// starts empty.
		/// </summary>
		[PropertyMetadata(true, "Media Type", "", "The type used to select what shows.")]
		public string LayoutType { get; set; }

		[PropertyMetadata(true, "Media Thumbnail", "", "A media which is used as a thumbnail on the landing page")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Thumbnail { get; set; }

		/// <summary>
		/// String1 through String5 carry no fixed meaning in this class; each starts empty and
		/// takes any text.
		/// </summary>
		[PropertyMetadata(true, "String 1", "", "A generic string available for use.")]
		public string String1 { get; set; }

		[PropertyMetadata(true, "String 2", "", "A generic string available for use.")]
		public string String2 { get; set; }

		[PropertyMetadata(true, "String 3", "", "A generic string available for use.")]
		public string String3 { get; set; }

		[PropertyMetadata(true, "String 4", "", "A generic string available for use.")]
		public string String4 { get; set; }

		[PropertyMetadata(true, "String 5", "", "A generic string available for use.")]
		public string String5 { get; set; }

		/// <summary>
		/// Texture1 through Texture5 share the same attributes and default, differing only in
		/// label.
		/// </summary>
		[PropertyMetadata(true, "Texture 1", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Texture1 { get; set; }

		[PropertyMetadata(true, "Texture 2", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Texture2 { get; set; }

		[PropertyMetadata(true, "Texture 3", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Texture3 { get; set; }

		[PropertyMetadata(true, "Texture 4", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Texture4 { get; set; }

		[PropertyMetadata(true, "Texture 5", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Texture5 { get; set; }

		/// <summary>
		/// Video1 through Video5 use the same descriptor type and "ui" sub path as the textures, so
		/// nothing in the type separates video assets from images.
		/// </summary>
		[PropertyMetadata(true, "Video 1", "", "A generic Video available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Video1 { get; set; }

		[PropertyMetadata(true, "Video 2", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Video2 { get; set; }

		[PropertyMetadata(true, "Video 3", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Video3 { get; set; }

		[PropertyMetadata(true, "Video 4", "", "A generic texture available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Video4 { get; set; }

		[PropertyMetadata(true, "Video 5", "", "A generic Video available for use")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor Video5 { get; set; }

		/// <summary>
		/// Holds a loc ID number rather than an asset descriptor, unlike the media fields above.
		/// </summary>
		[PropertyMetadata(true, "Narrative Audio LocID", "", "An audio tag which should be specified by using a locID ")]
		public uint NarrativeAudioLocID { get; set; }
		
		/// <summary>
		/// Declared after the other properties but initialized in the constructor alongside
		/// Thumbnail.
		/// </summary>
		[PropertyMetadata(true, "Thumbnail Title", "","The thumnail title which shows on the top left of the media panel.")]
		public string ThumbnailTitle { get; set; }
	}
}
