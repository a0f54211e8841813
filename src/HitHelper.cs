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
            // The weapon's vitals operator tells a damaging hit from a healing one, as for the
            // vitals action.
            switch (weaponAttributes.Operator)
            {
                case VitalsOperator.Heal:
                    return HitEvent.HitType.Heal;
                case VitalsOperator.Damage:
                    return HitEvent.HitType.Damage;
                default:
                    return HitEvent.HitType.None;
            }
        }
    }
}
