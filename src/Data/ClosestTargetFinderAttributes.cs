namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.Numerics.Q64;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Editable settings for the closest-target strategy; the filter comes from the base class and
    /// only the search radius is added here.
    /// </summary>
    [AttributeType]
    public sealed class ClosestTargetFinderAttributes : TargetFinderAttributesBase
    {
        private Real radius;

        /// <summary>
        /// Real is the Q64 fixed-point type, so the radius is compared without floating-point drift
        /// between simulations.
        /// </summary>
        [PropertyMetadata(true, "Radius", "Targeting", "The radius within which to look for a target")]
        public Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => radius;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => radius = value;
        }

        /// <summary>
        /// Returns target finder strategy type associated with the attributes; as for the line finder,
        /// the strategy is keyed by this attributes type (TargetFinderHelper maps attributes types).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Type GetTargetFinderType()
        {
            return typeof(ClosestTargetFinderAttributes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClosestTargetFinderAttributes() : base()
        {

        }
    }
}
