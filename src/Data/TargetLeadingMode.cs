using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    public enum TargetLeadingMode
    {
        DirectAtTarget = 0,     // Where the target is
        LeadTarget = 1          // Where the target will go if it is moving
    }
}
