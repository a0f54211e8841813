/*
 * Records how much population an entity uses, as a single int amount.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class PopulationAttributes : EntityBlueprintElement
    {
        private int m_Amount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PopulationAttributes() { }

        /// <summary>
        /// The zero minimum is declared only by the attribute; the setter itself stores any int,
        /// negative ones included.
        /// </summary>
        [ValueRange(MinValue=0)]
        [PropertyMetadata(true, "Amount", "Population",
            "How much population this entity uses")]
        public int Amount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_Amount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_Amount = value;
            }
        }
    }
}
