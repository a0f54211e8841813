/*
 * Bit flags for an ability's states, one bit each from 0x1 to 0x80, so one value can hold several;
 * 0x30, for example, is Cast together with Activated, and zero is no state at all.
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
    public enum AbilityStateFlags
    {
        //  State flags
        Uninitialized                       =   0x1,
        Idle                                =   0x2,
        Approach                            =   0x4,
        Autocast                            =   0x8,
        Cast                                =  0x10,
        Activated                           =  0x20,
        Cooldown                            =  0x40,
        Locked                              =  0x80,
    }
}
