/*
 * Lists the power-ups a commander can be rewarded, as an array of references to
 * PowerUpActionAttributes behind a plain property.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class PowerUpActionCollectionAttributes : ObjectBase
    {
        /// <summary>
        /// Null until set; the getter returns this same array, so changing its elements changes the
        /// stored list.
        /// </summary>
        private Reference<PowerUpActionAttributes>[] m_PowerUps;

        [PropertyMetadata(true, "Power Ups", "Power Ups",
            "A list of power ups that can be rewarded to a commander")]
        public Reference<PowerUpActionAttributes>[] PowerUps
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_PowerUps;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_PowerUps = value;
            }
        }
    }
}
