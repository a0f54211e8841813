/*
 * Data for a tech: its shown name, tooltip, audio tags, the tech tree level it is unlocked on, and
 * the ability type it stands for. After OnLoad, AudioTags is non-null, so code reading the tags
 * after loading does not need a null check for them.
 */
using Carbon.Attributes;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class TechAttributes : ObjectBase, IPostProcessed
    {
        /// <summary>
        /// Starting size passed to the AudioTagCollection that OnLoad creates when the data gives
        /// no audio tags.
        /// </summary>
        private const int kInitialAudioTagCollectionSize = 4;
        #region Fields

        private string _displayName;
        private ParameterizedTooltipAttributes _tooltip;
        private AudioTagCollection _audioTags;
        #endregion Fields

        #region Properties

        [PropertyMetadata(true, "Display Name", "Tech", "The user facing name of the tech.")]
        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Tooltip may stay null after loading; OnLoad gives a default only to AudioTags.
        /// </summary>
        [PropertyMetadata(true, "Tooltip", "UI", "The text to display when showing a tooltip.")]
        public ParameterizedTooltipAttributes Tooltip
        {
            get
            {
                return _tooltip;
            }

            set
            {
                _tooltip = value;
            }
        }

        [PropertyMetadata(true, "Audio Tags", "Audio", "Tags to determine which speech & sfx events to trigger")]
        public AudioTagCollection AudioTags
        {
            get
            {
                return _audioTags;
            }

            set
            {
                _audioTags = value;
            }
        }

        [PropertyMetadata(true, "Level", "Tech", "The tree the tech is unlocked on: the entity's, or (Instance) the one entity's that equips it; an entity-level unlock reaches the tree's realizations too.")]
        public TechTreeLevel Level { get; set; }

        [PropertyMetadata(true, "Ability Type", "Tech", "What the tech stands for; a Produce tech (a bought production) does not reach the tree's realizations.")]
        public AbilityType AbilityType { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs after the data is loaded. An AudioTags collection set by the data is kept as it is,
        /// and only a missing one is replaced by a new collection sized by
        /// kInitialAudioTagCollectionSize.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            if (_audioTags is null)
            {
                _audioTags = new AudioTagCollection(kInitialAudioTagCollectionSize);
            }
        }

        #endregion Methods
    }
}
