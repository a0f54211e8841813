using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum StatusEffectDestackingBehaviour
    {
        AllStacks       = 0,    // All stacks removed at once
        SingleStack,            // Only one stack removed at a time
    }
}
