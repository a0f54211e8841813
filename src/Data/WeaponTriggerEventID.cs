/*
 * Weapon events counting up from None at zero: kills, and begin and end of idle, windup, burst,
 * round ejection, cooldown, reload and burst grace.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum WeaponTriggerEventID
    {
        None = 0,
        OnEntityKilled,
        OnIdleBegin,
        OnIdleEnd,
        OnWindupBegin,
        OnWindupEnd,
        OnBurstBegin,
        OnBurstEnding,
        OnEjectRoundBegin,
        OnEjectRoundEnd,
        OnCooldownBegin,
        OnCooldownEnd,
        OnReloadBegin,
        OnReloadEnd,
        OnBurstEnd,
        OnBurstGraceBegin,
        OnBurstGraceEnd,
    }
}
