/*
 * Data for a requirement that tests an entity's tags. It holds an array of tag filters, exposed to
 * property metadata, plus required and excluded flag arrays. JSON skips the flag arrays in both
 * directions, and their property metadata is marked false, so their values come only from code
 * that sets them. DirectCopyOnMigration marks them for direct copy when migrated.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;
using LitJson;

namespace Carbon.Simulation
{
    /// <summary>
    /// This requirement is checks if any of the targeted entity's tags pass the filter.
    /// </summary>
    [AttributeType]
    public sealed class TagRequirement : RequirementBase
    {
        // Fields -------------------------------
        private TagFilter[] _filter;

        /// <summary>
        /// Backs RequiredTagsFlags.
        /// </summary>
        private BoolArray _whitelistTagsFlags;
        /// <summary>
        /// Backs ExcludedTagsFlags.
        /// </summary>
        private BoolArray _blacklistTagsFlags;

        // Properties ---------------------------
        /// <summary>
        /// Filter based on the subject's tags.
        /// </summary>
        [PropertyMetadata(true, "Tags Filter", "Requirement", "Filter based on the subject's tags.")]
        public TagFilter[] TagsFilter 
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _filter; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { _filter = value; }
        }

        /// <summary>
        /// Not read from or written to JSON, so a loaded requirement holds only what code assigns
        /// here.
        /// </summary>
        [JsonIgnore(JsonIgnore.Serializing | JsonIgnore.Deserializing), PropertyMetadata(false), DirectCopyOnMigration]
        public BoolArray RequiredTagsFlags
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _whitelistTagsFlags; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { _whitelistTagsFlags = value; }
        }

        /// <summary>
        /// Same JSON and migration handling as the required flags.
        /// </summary>
        [JsonIgnore(JsonIgnore.Serializing | JsonIgnore.Deserializing), PropertyMetadata(false), DirectCopyOnMigration]
        public BoolArray ExcludedTagsFlags
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _blacklistTagsFlags; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { _blacklistTagsFlags = value; }
        }

        // Constructors -------------------------
        public TagRequirement()
        {
        }
    }
}
