using System.Runtime.CompilerServices;
using Carbon.Audio;
using Carbon.Core;
using Carbon.Core.Components;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Gets hit details from weapon data.
    /// </summary>
    public static class HitHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HitEvent.HitType GetHitType(WeaponAttributes weaponAttributes)
        {
            throw null;
        }
    }
}
