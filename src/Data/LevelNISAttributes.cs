using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Data.ComponentCommand.AbilityCommand.ActionParamaters;
using Carbon.Simulation.Data.Map;

using Carbon.Core.ExceptionHandling;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Descriptor for a level NIS
    /// </summary>
    public sealed class LevelNISDescriptor
    {
        #region Fields

        /// <summary>
        /// This name is also the key in LevelNISKeyedCollection, so it must be unique within a
        /// level and should not change once the descriptor is in the collection.
        /// </summary>
        private string _nisName;
        /// <summary>
        /// The asset is resolved under the "nis" sub path of the asset bundle.
        /// </summary>
        private StreamableAssetDescriptor _nisAsset;
        /// <summary>
        /// Defaults to FullScreen, the first enum value.
        /// </summary>
        private LevelNISAttributes.NISTarget _target;
        /// <summary>
        /// The simulation relies on this length to stay in step in multiplayer, so it should match
        /// how long the asset really plays.
        /// </summary>
        private Real _length;
        /// <summary>
        /// Defaults to false, so player input stays active during the NIS unless this is set.
        /// </summary>
        private bool _lockoutPlayerInput;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Name which referes to this NIS
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Misc",
            subCategory: "NIS Name",
            description: "The name to be used when referencing this NIS from LUA.")]
        public string NISName { get => _nisName; set => _nisName = value; }

        /// <summary>
        /// The actual NIS scene
        /// </summary>
        [StreamableAssetTypeProperty(AssetBundleSubPath = "nis")]
        [PropertyMetadata(
            isAnimatable: true,
            category: "Misc",
            subCategory: "NISes asset (scene or video)",
            description: "The asset to be loaded for this NIS")]
        public StreamableAssetDescriptor NISAsset { get => _nisAsset; set => _nisAsset = value; }

        /// <summary>
        /// Where the scene is rendered to
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Misc",
            subCategory: "NIS Render Target",
            description: "The target to render the NIS to.")]
        public LevelNISAttributes.NISTarget Target { get => _target; set => _target = value; }

        /// <summary>
        /// Length of the NIS
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Misc",
            subCategory: "NIS length(seconds)",
            description: "The amount of time the NIS lasts. Required for the sim to synchronize in MP")]
        public Real Length { get => _length; set => _length = value; }

        /// <summary>
        /// whether the NIS locks player input
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Misc",
            subCategory: "Lock player input",
            description: "Whether or not this NIS locks player input.")]
        public bool LockoutPlayerInput { get => _lockoutPlayerInput; set => _lockoutPlayerInput = value; }

        #endregion Properties
    }

    /// <summary>
    /// Holds every NIS for a level, keyed by name, so each one can be looked up from Lua.
    /// </summary>
    [AttributeType]
    public sealed class LevelNISAttributes : ObjectBase
    {
        #region Fields

        /// <summary>
        /// Starts null, because no constructor creates it.
        /// </summary>
        private LevelNISKeyedCollection _nisDescriptors;

        #endregion Fields

        #region Properties

        /// <summary>
		/// The NIS descriptors of the level
		/// </summary>
		[PropertyMetadata(
			isAnimatable: true,
			category: "Misc",
			subCategory: "NISes for level",
			description: "NIS descriptors")]
        public LevelNISKeyedCollection LevelNISes { get => _nisDescriptors; set => _nisDescriptors = value; }

        #endregion

        /// <summary>
		/// Collection of NIS descriptors keyed on their name.
		/// </summary>
		public class LevelNISKeyedCollection : KeyedCollection<string, LevelNISDescriptor>
        {
            #region Protected Methods

            /// <summary>
            /// A key is read when an item is added, so adding two descriptors with the same NISName
            /// fails.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override string GetKeyForItem(LevelNISDescriptor item)
            {
                // A null NISName gives a null key. Lookups by name must then use exactly the same
                // string, since no normalization is applied here.
                return item.NISName;
            }

            #endregion Protected Methods
        }

        /// <summary>
        /// Target to render to
        /// </summary>
        public enum NISTarget
        {
            /// <summary>
            /// Render to fullscreen
            /// </summary>
            FullScreen,
            /// <summary>
            /// Render to the PiP area
            /// </summary>
            PiP
        }
    }
}
