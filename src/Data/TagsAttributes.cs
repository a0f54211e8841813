using System.Runtime.CompilerServices;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Utility;
using Carbon.Core.Validation;

using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class TagsAttributes : EntityBlueprintElement
    {
        #region Properties

        /// <summary>
        /// Built at load time from BaseTags and BaseTagCollections, so it is neither saved nor
        /// edited, only copied over on migration.
        /// </summary>
        [PropertyMetadata(false, "", "", "")]
        [DirectCopyOnMigration]
        [JsonIgnore(JsonIgnore.IgnoreFlags.ReadAndWrite)] // We don't want to serialize this. Baked at load time from strings
        public Collection<Tag> Tags { get; set; }

        /// <summary>
        /// Flags matching the tags, baked at load time along with Tags.
        /// </summary>
        [PropertyMetadata(false, "", "", "")]
        [DirectCopyOnMigration]
        [JsonIgnore(JsonIgnore.IgnoreFlags.ReadAndWrite)] // We don't want to serialize this. Baked at load time from strings
        public BoolArray BaseTagsFlags { get; set; }

        /// <summary>
        /// Authored input; Tags and BaseTagsFlags are derived from these references and from the
        /// collections below.
        /// </summary>
        [PropertyMetadata(true, "Tags", "Tags", "Tag labels used for identification and classification of this entity")]
        public Reference<Tag>[] BaseTags { get; set; }
        [PropertyMetadata(true, "Tag Collections", "Tags", "Collection of tag labels used for identification and classification of this entity")]
        public Reference<TagCollectionAttributes>[] BaseTagCollections { get; set; }

        #endregion Properties

        #region Constructors

        public TagsAttributes()
        {
        }

        #endregion Constructors
    }
}
