/*
 * Holds the radius setting of an AI ability influence map as editable attribute data that reports
 * each change of its value.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class AIAbilityInfluenceMapAttributes : ObjectBase
    {
        private Real radius;

        /// <summary>
        /// The radius of the ability or the maximum radius to look for entities.
        /// </summary>
        [PropertyMetadata(true, "Radius", "Ability Influence Map", "The radius of the ability or the maximum radius to look for entities.")]
        public Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => radius;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The radius may only change before the object is hydrated; the assert fires
                // otherwise.
                ST_Assert.False(IsHydrated);

                // Setting the value it already holds returns early, so no change notification is
                // raised.
                if (radius == value) return;
                radius = value;
                SetValueChanged(nameof(Radius));
            }
        }
    }
}
