/*
 * Status effect events for begin, end, each stack added or removed, and reaching, holding or
 * losing the maximum stacks; numbered from one, so zero matches none.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum StatusEffectTriggerEventID
    {
        OnEffectBegin        = 1,
        OnStackAdded         = 2,
        OnStackRemoved       = 3,
        OnEffectEnd          = 4,
        OnMaxStacksReached   = 5,
        OnMaxStacksSustained = 6,
        OnMaxStacksLost      = 7,
    }
}
