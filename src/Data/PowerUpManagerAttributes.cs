/*
 * Holds the settings for managing power-up locations: the per-collection properties, one mandatory
 * power-up reference, how many locations activate at once, and three timing values. Each setting
 * is a private field exposed through a plain get/set property with no checks. The class itself
 * relates none of the values to one another.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class PowerUpManagerAttributes : ObjectBase
    {
        /// <summary>
        /// Backs PropertiesCollection; it holds PowerUpCollectionProperties objects directly rather
        /// than references, and the getter returns this same array.
        /// </summary>
        PowerUpCollectionProperties[] m_PowerUps;

        /// <summary>
        /// Backs MandatoryPowerUp, a reference to PowerUpActionAttributes; it is not marked
        /// RequiredReference.
        /// </summary>
        Reference<PowerUpActionAttributes> m_MandatoryPowerUp;

        /// <summary>
        /// Backs SimultaneousActivationCount despite its name; no ValueRange is declared, so zero
        /// and negative counts are stored as given.
        /// </summary>
        int m_PowerUpLocationsCount;
        /// <summary>
        /// The three times below have no ValueRange attribute either, and any Real, including zero
        /// or a negative one, is stored unchanged. Their descriptions put them in sequence: the
        /// wait before countdown, the countdown shown before a location activates, and the longest
        /// a location stays active untaken.
        /// </summary>
        Real m_TimeUntilCountdown;
        Real m_CountdownTime;
        Real m_MaximumActivationTime;

        [PropertyMetadata(true, "Power Up Properties Collection", "Power Ups",
            "The number of power up locations to activate at the same time")]
        public PowerUpCollectionProperties[] PropertiesCollection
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

        [PropertyMetadata(true, "Mandatory power up", "Power Ups",
            "A power up that will always spawn")]
        public Reference<PowerUpActionAttributes> MandatoryPowerUp
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_MandatoryPowerUp;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_MandatoryPowerUp = value;
            }
        }

        /// <summary>
        /// This count and PropertiesCollection are independent here, so the count is not limited by
        /// the collection's length.
        /// </summary>
        [PropertyMetadata(true, "Simultaneous Activations", "Power Ups",
            "The number of power up locations to activate at the same time")]
        public int SimultaneousActivationCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_PowerUpLocationsCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_PowerUpLocationsCount = value;
            }
        }

        [PropertyMetadata(true, "Time until countdown", "Power Ups",
            "The amount of time until power ups enter countdown time")]
        public Real TimeUntilCountdown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_TimeUntilCountdown;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_TimeUntilCountdown = value;
            }
        }

        [PropertyMetadata(true, "Countdown time", "Power Ups",
            "The amount of time to display the countdown until the power up location activates")]
        public Real CountdownTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_CountdownTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_CountdownTime = value;
            }
        }

        [PropertyMetadata(true, "Maximum activation time", "Power Ups",
            "The maximum amount of time for a power up location to stay active if the power up hasn't been taken")]
        public Real MaximumActivationTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_MaximumActivationTime;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_MaximumActivationTime = value;
            }
        }
    }
}
