/*
 * Describes an entity tracker report as a list of EntityTypePair entries, each tying one
 * EntityTrackerTag to the array of Tag references that apply to it. EntityTrackerAttributes owns
 * the array of pairs, and each pair owns its own tag array. Every accessor stores or returns the
 * reference exactly as given, with no copying or validation.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class EntityTrackerAttributes : ReportBaseAttributes
    {
        /// <summary>
        /// Can hold several pairs with the same EntityTrackerTag; nothing here merges or rejects
        /// them.
        /// </summary>
        private EntityTypePair[] m_tagCollectionsForEntityTypes;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityTrackerAttributes() { }

        [PropertyMetadata(true, "Entity Type Collection", "Reports",
            "Collection of mapping between Tags and AI Identifier")]
        public EntityTypePair[] EntityTypeCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_tagCollectionsForEntityTypes; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_tagCollectionsForEntityTypes = value; }
        }
    }

    public sealed class EntityTypePair
    {
        private EntityTrackerTag m_EntityTrackerTag;
        /// <summary>
        /// Marked RequiredReference like the entity type; the setter itself stores whatever array
        /// it receives, null included.
        /// </summary>
        private Reference<Tag>[] m_tagCollection;

        [RequiredReference]
        [PropertyMetadata(true, "Entity Type", "Reports",
            "The entity type for which the tags apply")]
        public EntityTrackerTag EntityTrackerTag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_EntityTrackerTag; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_EntityTrackerTag = value; }
        }

        [RequiredReference]
        [PropertyMetadata(true, "Tag Collection", "Reports",
            "A list of Tags that apply to the specified entity type")]
        public Reference<Tag>[] TagCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_tagCollection; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_tagCollection = value; }
        }
    }
}
