/*
 * Bit flags for collision layers: None is zero, and Ground with Air gives 0x3 for both.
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
    public enum RTSCollisionLayer
    {
        None    = 0x0,
        Ground  = 0x1,
        Air     = 0x2
    }
}
