namespace Carbon.Simulation.Data
{
    using Attributes;
    using CoreAttributes = Core.Attributes;
    using Core.Collections;
    using Core.Numerics.Q64;
    using Simulation;

    using System.Runtime.CompilerServices;

    using Core;

    /// <summary>
    /// a collection of weighted power-ups
    /// </summary>
    public class PowerUpCollectionProperties
    {
        private PowerUpRarity m_rarity;
        private int m_weight;
        private Reference<PowerUpActionCollectionAttributes> m_actionCollection;
        private KeyValueTuple<Real, int>[] m_timeWeightTuples;

        /// <summary>
        /// Gets or sets the power up rarity.
        /// </summary>
        [PropertyMetadata(true, "Power Up Collection Rarity", "Power Ups", "The rarity type for this Power Up Collection.")]
        public PowerUpRarity Rarity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_rarity; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_rarity = value; }
        }

        /// <summary>
        /// Gets or sets the percentage to spawn this power-up
        /// </summary>
        [PropertyMetadata(true, "Power Up Collection Weight", "Power Ups", "The chance this an ability from this power up collection will be chosen as a reward when a power up location activates.")]
        public int Weight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_weight; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_weight = value; }
        }

        /// <summary>
        /// Gets or sets the power-up entity collection
        /// </summary>
        [PropertyMetadata(true, "Power Up Action Collection", "Power Ups", "Placed Power Up Entity collection")]
        public Reference<PowerUpActionCollectionAttributes> ActionCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_actionCollection; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_actionCollection = value; }
        }

        /// <summary>
        /// Gets or sets the percentage of this power up's weight, simulation time pairs.
        /// </summary>
        [PropertyMetadata(true, "Power Up Time/Weight Pairs", "Power Ups", "The Time that the existing weight of this power up should change to the supplied weight.")]
        public KeyValueTuple<Real, int>[] TimeWeightTuples
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_timeWeightTuples; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_timeWeightTuples = value; }
        }
    }
}
