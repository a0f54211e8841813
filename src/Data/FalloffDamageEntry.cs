/*
 * Stores one falloff step: a range from the centre and a scalar from 0 to 1 that damage is
 * multiplied by up to that range.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    [System.Serializable]
    public partial class FalloffDamageEntry
    {
        private int range;
        private Real scalar;

        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Range", "Falloff", "The distance from the center up to which the falloff factor is applied.")]
        public int Range
        {
            get => range;
            set => SetField(ref range, value);
        }

        [ValueRange(MinValue = 0, MaxValue = 1)]
        [PropertyMetadata(true, "Scalar", "Falloff", "The falloff factor that the damage is multiplied against.")]
        public Real Scalar
        {
            get => scalar;
            set => SetField(ref scalar, value);
        }

        /// <summary>
        /// A plain assignment with no other work, so both properties here are simple stores.
        /// </summary>
        private static void SetField<T>(ref T field, T value)
        {
            field = value;
        }
    }
}
