/*
 * Conditions that block autocast; the values are bit shifts, so Never and WhileMoving can be
 * combined, while Always is zero.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum AbilityAutocastBlockFlags
    {
        Always     = 0,
        Never      = 1 << 0,
        WhileMoving = 1 << 1
    }
}
