/*
 * Base for the target finder attribute types. Each subclass names, through GetTargetFinderType,
 * the type its finder strategy is keyed by, and all of them share a required target filter
 * reference. ClosestTargetFinderAttributes, for one, returns its own type.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System;
    using System.Runtime.CompilerServices;

    public abstract class TargetFinderAttributesBase : ObjectBase
    {
        private Reference<TargetFilterAttributes> targetFilter;

        /// <summary>
        /// Maps attributes object to target finder strategy type
        /// </summary>
        public abstract Type GetTargetFinderType();

        [RequiredReference]
        [PropertyMetadata(true, "Target Filter", "Target selection", "Filter used to find the correct target")]
        public Reference<TargetFilterAttributes> TargetFilter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => targetFilter;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => targetFilter = value;
        }
    }
}
