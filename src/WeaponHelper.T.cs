using System.Diagnostics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// The weapon helpers of this version that fit it: WeaponHelper.cs is the other version's
    /// helper and stays out of the build; its damage-per-second formula over plain timing values
    /// is the one this version's UnitStatHelper calls.
    /// </summary>
    public static class WeaponHelper
    {
        #region DPS Calculation

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Real CalculateDamagePerSecond(Real damagePerHit, int frequency, int shotsPerBurst,
            Real burstTime, Real cooldownTime, Real windupTime, Real reloadTime)
        {
            Debug.Assert(frequency >= 1);
            Debug.Assert(shotsPerBurst >= 1);
            Debug.Assert(burstTime >= 0);
            Debug.Assert(cooldownTime >= 0);
            Debug.Assert(windupTime >= 0);
            Debug.Assert(reloadTime >= 0);
            // Example: burst 1 s, 4 shots, cooldown 2, windup 0.5, reload 2, frequency 3. Time per
            // hit is 0.25, the burst cycle is 2 + 0.5 + 0.5 + 1 = 4, the frequency cycle is 0.75,
            // the longer is 4, and 10 damage per hit gives 10 / 4 * 4 = 10 DPS.
            var timePerHit = burstTime / shotsPerBurst;
            var burstCycle = cooldownTime
                             + windupTime
                             + (reloadTime / shotsPerBurst)
                             + burstTime;
            var frequencyCycle = timePerHit * frequency;
            // The slower of the two cycles limits the damage rate; if both are zero the division
            // has no guard.
            var totalTimeToDealDamage = burstCycle > frequencyCycle ? burstCycle : frequencyCycle;
            var damagePerSecond = damagePerHit / totalTimeToDealDamage * shotsPerBurst;
            return damagePerSecond;
        }

        #endregion
    }
}
