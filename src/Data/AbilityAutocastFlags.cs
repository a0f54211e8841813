/*
 * Flags for ability autocast; with [Flags] and bit values both can be set at once, giving 0x3, and
 * zero means neither.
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
    public enum AbilityAutocastFlags
    {
        Autocast =                      0x1,
        AutocastEnabledOnSpawn =        0x2,
    }
}
