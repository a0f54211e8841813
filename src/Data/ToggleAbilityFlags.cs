/*
 * Bit flags for toggle abilities; None is zero, and the one flag activates the initial ability on
 * spawn.
 */
using System;

using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    [System.Flags]
    public enum ToggleAbilityFlags
    {
        None                                = 0x0,
        ActivateInitialAbilityOnSpawn       = 0x1,
    }
}
