/*
 * Bit flags over uint for which target checks apply; All sets all 32 bits, so it covers the three
 * named checks and any other bit.
 */
using System;

using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    [Flags]
    public enum TargetRequirements : uint
    {
        None            = 0x00000000,
        TargetType      = 0x00000001,
        Targetability   = 0x00000002,
        Alliance        = 0x00000004,
        All             = 0xffffffff,
    }
}
