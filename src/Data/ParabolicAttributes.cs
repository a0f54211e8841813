/*
 * Stores three non-negative Real settings that shape a parabolic path: the preferred peak height,
 * the 2D distance beyond which that height is described as applying, and a floor on the peak
 * height. The class only holds the numbers; it computes no path and picks no height itself.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ParabolicAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// Per the property descriptions, heights are relative to the entity's starting height;
        /// nothing here requires MinimumHeight to be at most OptimalHeight.
        /// </summary>
        private Real m_OptimalHeight;
        private Real m_Distance2DforOptimalHeight;
        private Real m_MinimumHeight;

        /// <summary>
        /// All three setters store the value unchecked; the zero minimum exists only as attribute
        /// metadata.
        /// </summary>
        [ValueRangeAttribute(MinValue = 0.0f)]
        [PropertyMetadataAttribute(true, "Optimal Parabolic Height", "Parabolic", 
            "The ideal peak height of the entity (relative to its starting height) on its parabolic path.")]
        public Real OptimalHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_OptimalHeight;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_OptimalHeight = value; }
        }

        [ValueRangeAttribute(MinValue = 0.0f)]
        [PropertyMetadataAttribute(true, "Optimal 2D Parabolic Distance", "Parabolic", 
            "If the target is past the specified 2D distance the Optimal Parabolic Height will be used. Otherwise a different height [not lower than the Minimum Parabolic Height] will be used")]
        public Real Distance2DForOptimalHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_Distance2DforOptimalHeight;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_Distance2DforOptimalHeight = value; }
        }

        [ValueRangeAttribute(MinValue = 0.0f)]
        [PropertyMetadataAttribute(true, "Minimum Parabolic Height", "Parabolic", 
            "Ensures that the parabolic peak height of the entity (relative to its starting height) is never below this value.")]
        public Real MinimumHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_MinimumHeight;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_MinimumHeight = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParabolicAttributes() { }
    }
}
