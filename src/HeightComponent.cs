/*
 * A pooled component that carries height attributes, a vertical Speed and an optional tier offset
 * for this instance only. Reserve(attributes) takes an instance from the pool, stores the
 * attributes and starts Speed at their MaximumVerticalSpeed. HeightTierOffset returns the custom
 * offset after SetCustomHeightTierOffset, and the attributes' offset after
 * RemoveCustomHeightTierOffset or a release.
 */
using System.Runtime.CompilerServices;
using Carbon.Audio;
using Carbon.ColonySim;
using Carbon.Common.Numerics;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.GameObjects;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class HeightComponent : PooledComponentBase<Sim, HeightComponent>
    {
        public HeightAttributes Attributes;
        public Real Speed;

        private bool UseCustomHeightTierOffset;
        private ushort CustomHeightTierOffset;
        /// <summary>
        /// Without a custom offset this reads Attributes, so the attributes must be set first, as
        /// Reserve(attributes) does.
        /// </summary>
        public ushort HeightTierOffset => UseCustomHeightTierOffset ? CustomHeightTierOffset : Attributes.HeightTierOffset;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCustomHeightTierOffset(ushort customHeightTierOffset)
        {
            UseCustomHeightTierOffset = true;
            CustomHeightTierOffset = customHeightTierOffset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCustomHeightTierOffset()
        {
            CustomHeightTierOffset = 0;
            UseCustomHeightTierOffset = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HeightComponent Reserve(HeightAttributes attributes)
        {
            HeightComponent heightComponent = Reserve();

            heightComponent.Attributes = attributes;
            heightComponent.Speed = heightComponent.Attributes.MaximumVerticalSpeed;

            return heightComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Release drops the attributes and the custom offset so that a reused instance starts
            // without them. Speed is left alone because the next Reserve(attributes) overwrites
            // it.
            Attributes = null;

            CustomHeightTierOffset = 0;
            UseCustomHeightTierOffset = false;
        }
    }
}
