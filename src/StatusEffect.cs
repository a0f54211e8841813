/*
 * Holds the runtime state of one applied status effect: how long it has run, how long it lasts,
 * its defining attributes and an action-state container.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class StatusEffect
    {
        public const int kPoolSize       = 1000;
        public const int kWatermarkGrowth = 50;

        public Real EffectElapsedTime;
        
        public Real EffectDuration;
        
        public StatusEffectAttributes Attributes;
        
        public ActionStateContainer ActionState;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatusEffect()
        {
        }

        /// <summary>
        /// Only Attributes is set here; elapsed time, duration and action state keep their default
        /// values until they are assigned elsewhere.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatusEffect(StatusEffectAttributes attributes)
        {
            Attributes = attributes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            int checksum = 0;
            return checksum;
        }
    }
}
