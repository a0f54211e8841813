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
    public sealed class TagsAttributes : EntityBlueprintElement, IPostProcessed
    {
        public static readonly string Key = nameof(TagsAttributes);

        /// <summary>
        /// The number of tags the game data holds, set when the tag ids are assigned
        /// (TagsHelper.AssignTagIDs).
        /// </summary>
        public static int TagCount;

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
        /// The number of tags, and the tag at an index, as the AI's infrastructure reads them.
        /// </summary>
        [PropertyMetadata(false, "", "", "")]
        [JsonIgnore(JsonIgnore.IgnoreFlags.ReadAndWrite)]
        public int Count => Tags == null ? 0 : Tags.Count;

        public Tag this[int index] => Tags[index];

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

        #region IPostProcessed

        /// <summary>
        /// Bakes Tags from BaseTags and then each collection's tags (each tag once, in that order)
        /// and BaseTagsFlags from them, once the tag ids are assigned.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            TagsHelper.AssignTagIDs(attributeDB);

            Tags = new Collection<Tag>();
            AddTags(BaseTags);
            if (BaseTagCollections != null)
            {
                foreach (Reference<TagCollectionAttributes> collection in BaseTagCollections)
                {
                    if (collection != null && collection.Target != null)
                    {
                        AddTags(collection.Target.Tags);
                    }
                }
            }

            BaseTagsFlags = new BoolArray(TagsHelper.GetMaxTagsFlagsLength());
            for (int i = 0; i < Tags.Count; ++i)
            {
                BaseTagsFlags.SetValue(Tags[i].TagID.Value, true);
            }
        }

        private void AddTags(Reference<Tag>[] tags)
        {
            if (tags == null)
            {
                return;
            }

            foreach (Reference<Tag> tag in tags)
            {
                if (tag != null && tag.Target != null && !Tags.Contains(tag.Target))
                {
                    Tags.Add(tag.Target);
                }
            }
        }

        #endregion IPostProcessed
    }
}
