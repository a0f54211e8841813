using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Decides what happens when an aggregate with an existing ID is applied again.
    /// </summary>
    public enum StatusEffectStackingBehaviour
    {
        Ignore  = 0,            // Ignore aggregation if an attribute with the same ID exist
        Replace,                // Replace the existing one with the same ID if there's one
        Combine                 // Combine multiple aggregates with the same ID
    }
}
