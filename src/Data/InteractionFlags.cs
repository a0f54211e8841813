/*
 * Bit flags for how an entity can be interacted with: targetable, player controllable, or both at
 * 0x3.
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
    public enum InteractionFlags
    {
        Targetable = 0x1,
        PlayerControllable = 0x2,
    }
}
