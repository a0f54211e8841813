using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Map.Anchors;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation.Data
{
    // Determine where to calculate displacement (Input to check for validity) from
    public enum DisplacementRelativity
    {
        Origin = 0,
        Target = 1,
    }
}
