using System;

using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Bit flags; zero means neither behaviour applies.
    /// </summary>
    [System.Flags]
    public enum AbilityFlags
    {
        CastWithoutInterrupting =       0x1,
        StickyRecast =                  0x2,    // The ability is cast with the target locked.
    }
}
