using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tag ids and tag flags: every tag of the game data gets its id when the data loads, and the
    /// flags of tags attributes and tags components hold one flag per id.
    /// </summary>
    public static class TagsHelper
    {
        /// <summary>
        /// Numbers the tags of the game data from 1 in the order of their entry ids, so every peer
        /// loading the same data gives a tag the same id; id 0 stays the unassigned tag.
        /// TagsAttributes.TagCount becomes the number of tags.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AssignTagIDs(IAttributeDatabase attributeDB)
        {
            Collection<Tag> tags = attributeDB.GetAll<Tag>();
            for (int i = 0; i < tags.Count; ++i)
            {
                tags[i].TagID = new ID<Tag>(i + 1);
            }
            TagsAttributes.TagCount = tags.Count;
        }

        /// <summary>
        /// One flag per tag id; ids start at 1, so flag 0 (the unassigned tag) is never set. For
        /// example, 20 tags give 21 flags.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetMaxTagsFlagsLength()
        {
            return TagsAttributes.TagCount + 1;
        }

        /// <summary>
        /// Sets the live flags to the blueprint's tags and then applies the pending tag
        /// modifications in the order they were added: Enable sets a flag, Disable clears it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RecalculateFlags<TEntity>(TagsComponent<TEntity> tagsComponent)
            where TEntity : EntityType
        {
            AssertCorrectTagsFlagsLength(tagsComponent);

            BoolArray flags = tagsComponent.LiveTagsFlags;
            for (int index = 0; index < flags.Length; ++index)
            {
                flags.SetValue(index, false);
            }

            Collection<Tag> baseTags = tagsComponent.Attributes != null ? tagsComponent.Attributes.Tags : null;
            for (int i = 0; baseTags != null && i < baseTags.Count; ++i)
            {
                flags.SetValue(baseTags[i].TagID.Value, true);
            }

            // Policy: make sure the implementations of Tags in the mods update this if they ever modify the tags attributes.
            for (int i = 0; i < tagsComponent.TagModifications.Count; ++i)
            {
                TagModification modification = tagsComponent.TagModifications[i].TagModification;
                flags.SetValue(modification.Tag.Target.TagID.Value, modification.ModificationType == TagModificationType.Enable);
            }
        }


        #region TSim Implementations

        /// <summary>
        /// The flag index is the tag's id; an entity without tags has none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasTag<TEntity>(Entity<TEntity> entity, Tag tag)
            where TEntity : EntityType
        {
            TagsComponent<TEntity> component = entity.GetComponent<TagsComponent<TEntity>>();
            return component != null && component.Contains(tag) == true;
        }
        #endregion

        /// <summary>
        /// Compiled only in DEBUG builds, because of the Conditional attribute. Release builds skip
        /// the check completely.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertCorrectTagsFlagsLength<TEntity>(TagsComponent<TEntity> tagsComponent)
            where TEntity : EntityType
        {
            if (tagsComponent.LiveTagsFlags.Length != GetMaxTagsFlagsLength())
            {
                throw new ArgumentException("LiveTagsFlags of TagsComponent should store " + GetMaxTagsFlagsLength() + " flags," +
                    " but instead stored (" + tagsComponent.LiveTagsFlags.Length + ").");
            }
        }
    }
}
