/*
 * Kinds of timer, numbered upward from TimeSinceLastAttack at zero to TimeCheckExpansionSafety at
 * nine.
 */
using Lidgren.Network;

using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    public enum TimerType
    {
        TimeSinceLastAttack = 0,
        TimeAttacking,
        TimeMoving,
        TimeStationary,
        TimeSinceDeactivated,
        TimeSinceActivated,
        TimeSinceLastHitByDamage,
        TimeSinceLastHitByHeal,
        TimeSinceTornDown,
        TimeCheckExpansionSafety
    }
}
