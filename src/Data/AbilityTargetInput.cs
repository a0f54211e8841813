/*
 * How many targets an ability takes as input: none, one or two; NoTarget is zero.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum AbilityTargetInput
    {
        NoTarget = 0,
        SingleTarget,
        DualTarget,
    }
}
