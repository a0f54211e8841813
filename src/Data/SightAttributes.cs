/*
 * Blueprint data for what an entity can see: whether it sees as a ground or air entity, how far it
 * sees, and how far it detects stealthed units.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class SightAttributes : EntityBlueprintElement
    {
        #region Constructors

        public SightAttributes()
        {
        }

        #endregion Constructors

        #region Properties

        [PropertyMetadata(true, "SightType", "Sight", "Is this a ground or air based entity?")]
        public SightType SightType { get; set; }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "SightRange", "Sight", "How far can this entity see other entities.")]
        public Real SightRange { get; set; }

        /// <summary>
        /// Kept separate from SightRange, and nothing here ties the two together, so either may be
        /// the larger.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "StealthDetectionRange", "Sight", "How far can this entity detect units in stealth mode.")]
        public Real StealthDetectionRange { get; set; }
        #endregion Properties
    }
}
