/*
 * Blueprint data for an entity's vertical movement: the height tier it flies at relative to the
 * terrain, and the limits on how fast it climbs or descends.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class HeightAttributes : EntityBlueprintElement
    {
        #region Constructors

        public HeightAttributes()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Stored as ushort, so the offset cannot be negative and tops out at 65535; unlike the
        /// other properties here it has no ValueRange.
        /// </summary>
        [PropertyMetadata(true, "Height Tier Offset", "HeightTier", "The height tier offset relative to the terrain height that this entity flies at.")]
        public ushort HeightTierOffset { get; set; }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Maximum Speed", "Height", "The maximum vertical speed of the unit in meters per second (before buffs).")]
        public Real MaximumVerticalSpeed { get; set; }

        /// <summary>
        /// Both timing values share the same non-negative range, so zero passes the range check.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Acceleration Time", "Height", "How fast the unit accelerates to max vertical speed from stopped.")]
        public Real VerticalAccelerationTime { get; set; }

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Braking Time", "Height", "How quickly the unit can stop from max vertical speed.")]
        public Real VerticalBrakingTime { get; set; }
        #endregion Properties
    }
}
