/*
 * Bit flags for what a target can be: None, an entity, a position, or both at 0x3.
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
    public enum TargetType
    {
        None        = 0x0,
        Entity      = 0x1,
        Position    = 0x2,
    }
}
