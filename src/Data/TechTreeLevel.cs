using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum TechTreeLevel
    {
        Entity      = 0,
        Commander   = 1,
        // An equippable ability's unlock on the one entity that holds it.
        Instance    = 2,
    }
}
