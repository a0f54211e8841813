using CoreAttr = Carbon.Core.Attributes;

namespace Carbon.Simulation.Data
{
    using Attributes;
    using Core;
    using Core.Numerics.Q64;
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Attributes to describe an target finder for area of effect actions
    /// </summary>
    [AttributeType]
    public sealed class AreaOfEffectTargetFinderAttributes : TargetFinderAttributesBase
    {
        private Real m_travelRange;
        private Real m_targetScoreThreshold;

        /// <summary>
        /// The distance the unit is allowed to travel to cast an AoE
        /// </summary>
        [PropertyMetadata( true, "Travel Range", "Targeting", "The distance the unit is allowed to travel to cast an AoE" )]
        public Real TravelRange
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_travelRange; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_travelRange = value; }
        }

        /// <summary>
        /// The minimum unit value (usually the number of entities) to be hit by an AoE
        /// </summary>
        [PropertyMetadata( true, "Min Target Count", "Targeting", "The minimum unit value (usually the number of entities) to be hit by an AoE." )]
        public Real MinTargetScore
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_targetScoreThreshold; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_targetScoreThreshold = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreaOfEffectTargetFinderAttributes" /> class.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public AreaOfEffectTargetFinderAttributes()
            : base()
        { }

        /// <summary>
        /// Links this data to the runtime target finder type that uses it.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public override Type GetTargetFinderType()
        {
            return typeof( RTS.RTSAreaOfEffectTargetFinder );
        }
    }
}
