using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A filter relating to tags.
    /// </summary>
    [Serializable]
    public class TagFilter 
    {
        //Fields -----------------------------------
        private Reference<Tag> _tag;
        /// <summary>
        /// The state chooses whether the tag must be present or absent for the filter to pass.
        /// </summary>
        private TagFilterState _requirement;

        //Properties -------------------------------
        /// <summary>
        /// The tag to filter
        /// </summary>
        [RequiredReference, PropertyMetadata(true, "Tag", "Tag", "The tag to filter")]
        public Reference<Tag> Tag
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _tag; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { _tag = value; }
        }

        /// <summary>
        /// Whether the tag is required to be or not be on the target to pass the filter.
        /// </summary>
        [PropertyMetadata(true, "Filter State", "Tag", "Whether the tag is required to be or not be on the target to pass the filter.")]
        public TagFilterState FilterState
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _requirement; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set { _requirement = value; }
        }

        //Methods ----------------------------------
        public override string ToString()
        {
            // Reads the tag's target, so an unresolved reference throws here.
            return $"{FilterState} {Tag.Target.Name}";
        }
    }
}
