using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;

using static Carbon.Core.Assertion;

namespace Carbon.Simulation
{
    // TechState
    public enum TechState
    {
        InQueue         = 0x1,
        InProduction    = 0x2,
        Completed       = 0x4,
        Locked          = 0x8,
    }
}
